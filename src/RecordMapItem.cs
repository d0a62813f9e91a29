/*
 * One map card in the world-record list. SetItem sets the card's background, its locked or
 * unlocked look, its title and its record texts. UpdateValues refreshes only the record texts for
 * the stored mapID, and SetUnlocked switches a locked card to the unlocked look. Start localizes
 * the column titles and wires the break button to start that map as a world-record attempt.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecordMapItem : MonoBehaviour
{
    public TextMeshProUGUI mapTitle;
    public TextMeshProUGUI worldRecordSecond;
    public TextMeshProUGUI personalRecordSecond;
    public TextMeshProUGUI percentage;
    public Image mapImage;
    public Button breakButton;
    public GameObject lockImage;

    public TextMeshProUGUI worldRecordTitle;
    public TextMeshProUGUI personalRecordTitle;
    public TextMeshProUGUI percentileTitle;

    private bool isUnlocked;

    public int mapID;

    private void Start()
    {
        worldRecordTitle.text = MultiLanguageControl.Instance.GetText("worldRecord");
        personalRecordTitle.text = MultiLanguageControl.Instance.GetText("personalRecord");
        percentileTitle.text = MultiLanguageControl.Instance.GetText("percentile");

        breakButton.onClick.AddListener(() =>
        {
            // The record UI is given the map before the game starts on it.
            GameUI.UiManagerNew.Instance.worldRecordUi.SetNewMapID(mapID);
            GameManager.Instance.StartGameToWorldRecord(mapID);
            AnalyticsManager.instance.PlayMapForWorldRecord();
        });
    }

    public void SetItem(int index, int id, Sprite mapSprite, bool isUnlocked, Sprite background)
    {
        GetComponent<Image>().sprite = background;
        this.isUnlocked = isUnlocked;
        mapID = id;

        if (isUnlocked)
        {
            lockImage.SetActive(false);
            mapImage.sprite = mapSprite;
            mapImage.color = Color.white;
        }
        else
        {
            lockImage.SetActive(true);
            mapImage.sprite = null;
            mapImage.color = Color.gray;
        }


        var myLastTime = MapRecordManager.Instance.MyRecords.GetTimeOfMap(id);

        // Titles are 1-based, so index 0 shows "Map 1".
        mapTitle.text = "Map " + (index + 1);
        // The "00.00" format pads to two integer digits and two decimals, e.g. 5.3 shows as 05.30.
        worldRecordSecond.text = GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(id).ToString("00.00");

        // A stored time of 0 means no personal record, so both the time and the percentile show a
        // dash.
        if (myLastTime <= 0)
        {
            personalRecordSecond.text = "-";
            percentage.text = "-";
        }
        else
        {
            personalRecordSecond.text = myLastTime.ToString("00.00");
            // "##.##" drops leading and trailing zeros and rounds to two decimals, e.g. 12.345
            // shows as %12.35 and 0.5 as %.5.
            percentage.text = "%" + GameManager.Instance.worldRecord.GetPercentageOfPersonalRecord(id, myLastTime).ToString("##.##");
        }
    }
    
    public void UpdateValues()
    {
        var myLastTime = MapRecordManager.Instance.MyRecords.GetTimeOfMap(mapID);

        worldRecordSecond.text = GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(mapID).ToString("00.00");

        if (myLastTime <= 0)
        {
            personalRecordSecond.text = "-";
            percentage.text = "-";
        }
        else
        {
            personalRecordSecond.text = myLastTime.ToString("00.00");
            percentage.text = "%" + GameManager.Instance.worldRecord.GetPercentageOfPersonalRecord(mapID, myLastTime).ToString("##.##");
        }
    }

    public void SetUnlocked(Sprite background, Sprite mapSprite)
    {
        GetComponent<Image>().sprite = background;
        lockImage.SetActive(false);
        mapImage.sprite = mapSprite;
        mapImage.color = Color.white;
        isUnlocked = true;
    }
}
