/*
 * Shows the localized loading word with one, two, then three dots, a second apart. It then tells
 * GameManager that loading is finished, fades the background and text out over 0.3 seconds, and
 * destroys itself when the text fade completes. In development mode it reports loading finished at
 * the end of the first frame.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
    public Image bgColor;
    public TextMeshProUGUI loadingText;

    private bool isLoadingFinished;

    private IEnumerator Start()
    {
        if (GameManager.Instance.DEVELOPMENT_MODE())
        {
            yield return new WaitForEndOfFrame();
            GameManager.Instance.LoadingFinished();
            Destroy(gameObject);
        }

        var loadingTextValue = MultiLanguageControl.Instance.GetText("loading");

        loadingText.text = loadingTextValue + ".";
        yield return new WaitForSeconds(1);

        loadingText.text = loadingTextValue + "..";
        yield return new WaitForSeconds(1);

        loadingText.text = loadingTextValue + "...";
        yield return new WaitForSeconds(1);

        isLoadingFinished = true;
        GameManager.Instance.LoadingFinished();
        bgColor.DOFade(0, 0.3f);
        loadingText.DOFade(0, 0.3f).OnComplete(() => { Destroy(gameObject); });
    }
}
