/*
 * Drives a records panel that switches between a scrolling list of map entries, a per-map search
 * view and an end-of-run view, with each switch turning one of the three on and the other two off.
 * The list is built when GameManager raises its loading-finished event, from the completed map ids
 * plus the current map, and a season completion can add one more entry. mapID is shared state:
 * SetSearchPanel or SetNewMapID writes it, and SetEndPanel and the break-record and play-again
 * buttons read it, so a setter has to run before those. Showing the panel refreshes every listed
 * entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI
{
    public class WorldRecordUi : UiPanelBase
    {
        public GameObject recordItemPrefab;

        public List<Sprite> mapSprites;

        public Transform gridParent;

        /// <summary>
        /// Entries in creation order; its count gives the index of the next entry and drives the
        /// computed content height.
        /// </summary>
        private List<RecordMapItem> recordItemList;

        public Sprite activeMapSprite;
        public Sprite deactiveMapSprite;

        public Button backButton;

        public GameObject scrollPanel;
        public GameObject searchPanel;
        public GameObject endPanel;
        public Image searchMapImage;
        public TextMeshProUGUI searchWorldRecord;
        public TextMeshProUGUI searchPersonalRecord;
        public TextMeshProUGUI searchPercentile;
        public Button breakRecordButton;
        public Button searchBackButton;

        public GameObject newBestGameobject;
        public TextMeshProUGUI newBestText;
        public TextMeshProUGUI finishTime;
        public TextMeshProUGUI endWorldRecord;
        public TextMeshProUGUI endPersonalRecord;
        public TextMeshProUGUI endPercentile;
        public Button playAgainButton;
        public Button endBackButton;

        /// <summary>
        /// Kept as the last child of the grid, below every map entry.
        /// </summary>
        public Transform passSeasonItem;

        /// <summary>
        /// Map that the search and end views and both replay buttons refer to.
        /// </summary>
        private int mapID;

        private void Awake()
        {
            // Created in Awake, so the list exists before the handlers subscribed in Start can add
            // to it.
            recordItemList = new List<RecordMapItem>();
        }

        private void Start()
        {
            GameManager.LoadingFinishedEvent += GameManager_LoadingFinishedEvent;
            SeasonManager.Instance.OnSeasonCompleted += Instance_OnSeasonCompleted;
            // Returns to the main menu and resets the panel to its list view, so the next Show
            // opens on the list.
            backButton.onClick.AddListener(() => { UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu); scrollPanel.SetActive(true); searchPanel.SetActive(false); endPanel.SetActive(false); });
            searchBackButton.onClick.AddListener(() => { scrollPanel.SetActive(true); searchPanel.SetActive(false); endPanel.SetActive(false); });
            breakRecordButton.onClick.AddListener(() => { Debug.Log($"map id: {mapID}"); GameManager.Instance.StartGameToWorldRecord(mapID);});
            // Passes no callback to the interstitial, then navigates and resets the views right
            // away.
            endBackButton.onClick.AddListener(() => { AdManager.instance.showInterstitial(null); UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu); scrollPanel.SetActive(true); searchPanel.SetActive(false); endPanel.SetActive(false); });
            // The run is started only from the callback handed to the interstitial, not directly
            // by the click.
            playAgainButton.onClick.AddListener(() => { AdManager.instance.showInterstitial(() => { Debug.Log($"map id: {mapID}"); GameManager.Instance.StartGameToWorldRecord(mapID); }); });
        }

        private void OnDestroy()
        {
            GameManager.LoadingFinishedEvent -= GameManager_LoadingFinishedEvent;
        }

        /// <summary>
        /// Sets the map used by SetEndPanel and the replay buttons without opening the search view.
        /// </summary>
        public void SetNewMapID(int mapID)
        {
            this.mapID = mapID;
        }

        public void SetSearchPanel(int mapID)
        {
            this.mapID = mapID;
            float personalRecord = MapRecordManager.Instance.MyRecords.GetTimeOfMap(mapID);
            // A time of zero or less means no personal record, so both the time and the percentile
            // show a dash.
            if (personalRecord <= 0)
            {
                searchPersonalRecord.text = "-";
                searchPercentile.text = "-";
            }
            else
            {
                // "00.00" pads and rounds, e.g. 7.5 becomes "07.50"; "##.##" turns a percentile of
                // 45.678 into "%45.68".
                searchPersonalRecord.text = personalRecord.ToString("00.00");
                searchPercentile.text = "%" + GameManager.Instance.worldRecord.GetPercentageOfPersonalRecord(mapID, personalRecord).ToString("##.##");
            }
            searchWorldRecord.text = GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(mapID).ToString("00.00");
            searchMapImage.sprite = mapSprites[mapID];
            scrollPanel.SetActive(false);
            searchPanel.SetActive(true);
            endPanel.SetActive(false);
        }

        public void SetEndPanel()
        {
            // The stored personal record is read first, and the last run time is then compared
            // against it.
            float personalRecord = MapRecordManager.Instance.MyRecords.GetTimeOfMap(mapID);

            finishTime.text = MapRecordManager.Instance.GetLastTimeOfMap().ToString("00.00");
            endWorldRecord.text = GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(mapID).ToString("00.00");
            endPersonalRecord.text = personalRecord.ToString("00.00");
            endPercentile.text = "%" + GameManager.Instance.worldRecord.GetPercentageOfPersonalRecord(mapID, personalRecord).ToString("##.##");
            // Equality counts as a new best, so a last time of 12.30 against a stored 12.30 still
            // shows the banner.
            if (MapRecordManager.Instance.GetLastTimeOfMap() <= personalRecord)
            {
                newBestGameobject.SetActive(true);
                
                newBestText.text = MultiLanguageControl.Instance.GetText("newPersonelRecord");

                // The personal-record text is replaced when the run is also strictly under the
                // world record, e.g. 12.30 against 12.50.
                if (MapRecordManager.Instance.GetLastTimeOfMap() < GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(mapID))
                {
                    newBestText.text = MultiLanguageControl.Instance.GetText("newWorldRecord");
                }
            }
            else
            {
                newBestGameobject.SetActive(false);
            }
            scrollPanel.SetActive(false);
            searchPanel.SetActive(false);
            endPanel.SetActive(true);
        }

        private void GameManager_LoadingFinishedEvent()
        {
            // The layout group stays off while children are added and is re-enabled once, after
            // all of them are in place.
            VerticalLayoutGroup vlg = gridParent.GetComponent<VerticalLayoutGroup>();
            vlg.enabled = false;

            List<int> completedMapIds = Values.GetCompletedMapIDs();

            // The current map is appended only when it is not already listed and fewer maps are
            // completed than exist, e.g. 3 of 10 completed with current id 3 gives 4 entries.
            if (completedMapIds.Count < GameManager.Instance.mapList.Count && !completedMapIds.Contains(GameManager.Instance.GetCurrentMapID()))
            {
                completedMapIds.Add(GameManager.Instance.GetCurrentMapID());
            }

            for (int i = 0; i < completedMapIds.Count; i++)
            {
                int id = completedMapIds[i];

                GameObject go = Instantiate(recordItemPrefab);
                RecordMapItem item = go.GetComponent<RecordMapItem>();

                // The list index is the entry's position; ids past the end of mapSprites get a
                // null sprite instead of indexing out of range.
                item.SetItem(i, id, (id >= mapSprites.Count) ? null : mapSprites[id], true, activeMapSprite);
                go.transform.SetParent(gridParent);
                // Reparenting keeps world-space values, so the anchored position and scale are
                // reset afterwards.
                go.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                go.transform.localScale = Vector3.one;
                recordItemList.Add(item);
                MultiLanguageControl.Instance.ChangeFontsForSelectedTextsInScene(go.GetComponentsInChildren<TextMeshProUGUI>());
            }

            passSeasonItem.SetAsLastSibling();
            vlg.enabled = true;
            // The layout runs for one frame to place the children, then is switched off so the
            // height set below is not overridden.
            BasicCoroutineHandler.Instance.WaitForEndOfFrame(() =>
            {
                vlg.enabled = false;
                // 430 per entry plus one extra for the season item, 10 per entry for spacing, plus
                // 150; e.g. 4 entries give 2150 + 40 + 150 = 2340.
                float targetHeight = 430 * (recordItemList.Count + 1) + 10 * recordItemList.Count + 150;
                gridParent.GetComponent<RectTransform>().sizeDelta = new Vector2(gridParent.GetComponent<RectTransform>().rect.size.x, targetHeight);
            });
        }

        /// <summary>
        /// Lists the current map when a season completes, unless an entry for it already exists.
        /// </summary>
        private void Instance_OnSeasonCompleted(int seasonID)
        {
            VerticalLayoutGroup vlg = gridParent.GetComponent<VerticalLayoutGroup>();
            vlg.enabled = false;
            int seasonLastMapID = GameManager.Instance.GetCurrentMapID();
            bool isMapListed = false;
            for (int i = 0; i < recordItemList.Count; i++)
            {
                if (recordItemList[i].mapID == seasonLastMapID)
                {
                    isMapListed = true;
                    break;
                }
            }
            if (!isMapListed)
            {
                GameObject go = Instantiate(recordItemPrefab);
                RecordMapItem item = go.GetComponent<RecordMapItem>();
                // The index equals the current count, so the new entry follows the existing ones.
                item.SetItem(recordItemList.Count, seasonLastMapID, (seasonLastMapID >= mapSprites.Count) ? null : mapSprites[seasonLastMapID], true, activeMapSprite);
                go.transform.SetParent(gridParent);
                go.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                go.transform.localScale = Vector3.one;
                recordItemList.Add(item);
                MultiLanguageControl.Instance.ChangeFontsForSelectedTextsInScene(go.GetComponentsInChildren<TextMeshProUGUI>());
            }

            passSeasonItem.SetAsLastSibling();
            vlg.enabled = true;
            BasicCoroutineHandler.Instance.WaitForEndOfFrame(() =>
            {
                vlg.enabled = false;
                float targetHeight = 430 * (recordItemList.Count + 1) + 10 * recordItemList.Count + 150;
                gridParent.GetComponent<RectTransform>().sizeDelta = new Vector2(gridParent.GetComponent<RectTransform>().rect.size.x, targetHeight);
            });
        }


        public override void Show(bool value)
        {
            base.Show(value);
            // Entries are refreshed on every Show call, whether the panel is being shown or
            // hidden.
            UpdateValues();
        }

        private void UpdateValues()
        {
            foreach (var item in recordItemList)
            {
                item.UpdateValues();
            }
        }
    }

}
