/*
 * Shows the panel at the end of a bonus level with the gold earned, offers a replay only when a
 * rewarded ad is ready, and picks image or text titles by language. The button handlers hand
 * control to the ad and game managers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class BonusFinishUi : MonoBehaviour
{


    public TextMeshProUGUI goldCount;
    public GameObject raceAgainButton;
    public List<Image> bonusLetters;
    public Image levelImage;
    public TextMeshProUGUI bonusTextForeign;
    public TextMeshProUGUI levelTextForeign;
    
    
    private int lastPlayedBonusLevelID = -1;

    public void SetupPanel(int goldCount)
    {
        this.goldCount.text = goldCount.ToString();
        this.gameObject.SetActive(true);
        // Ad readiness is checked once per setup, so the button does not appear later if an ad
        // loads afterwards.
        raceAgainButton.SetActive(AdManager.instance.isRewardedReady());
        bool isEnglish = MultiLanguageControl.Instance.CurrentLanguage == Languages.EN;
        // English shows the letter and level images; any other language shows the two text labels
        // instead.
        foreach (var letter in bonusLetters)
        {
            letter.gameObject.SetActive(isEnglish);
        }
    
        levelImage.gameObject.SetActive(isEnglish);
        bonusTextForeign.gameObject.SetActive(!isEnglish);
        levelTextForeign.gameObject.SetActive(!isEnglish);
    }
    
    

    public void RaceAgainButtonClicked()
    {
        AnalyticsManager.instance.BonusRewardedButtonClicked();
        // The restart and completion event run inside the callback passed to showRewarded, not
        // directly on click.
        AdManager.instance.showRewarded(() =>
        {
            GameManager.Instance.RestartBonusLevel();
            AnalyticsManager.instance.BonusRewardedButtonCompleted();
        });
    }

    public void ExitButtonClicked()
    {
        GameManager.Instance.ExitOnBonus();
    }
}
