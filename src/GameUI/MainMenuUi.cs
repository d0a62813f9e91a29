/*
 * Runs the main menu. Start binds the nickname field and the play, world-record, store and no-ads
 * buttons to GameManager, UiManagerNew and StoreManager, then opens on the main panel. Show
 * refreshes the gold and the bonus-level header, and once per GameManager.showMapPopup flag it
 * shows the sprite of the next uncompleted map. After loading, the record button follows
 * FirebaseController.RecordOn.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI
{
    public class MainMenuUi : UiPanelBase
    {
        public ProgressBarScript progressBarScript;
        public TMP_InputField nicknameInputField;
        public Button playButton;

        public GameObject mainPanel, popupPanel;
        public Image newMapPopupImage;


        public Button openStoreButton, closeStoreButton, recordButton, noAdsButton;
        public GameObject storePanel;

        public GameObject bonusLevelTitle, bonusLevelTitleForeign;

        public TextMeshProUGUI goldText;

        private Camera mainCamera;

        void Start()
        {
            // The camera must be cached before CloseStore below, which toggles it.
            mainCamera = Camera.main;
            nicknameInputField.text = GameManager.Instance.GetPlayerName();
            nicknameInputField.onEndEdit.AddListener(GameManager.Instance.SavePlayerName);
            playButton.onClick.AddListener(GameManager.Instance.StartSearching);
            recordButton.onClick.AddListener(() => {

                UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.WorldRecord);
                AnalyticsManager.instance.WorldRecordButtonClicked();
            });
            openStoreButton.onClick.AddListener(OpenStore);
            closeStoreButton.onClick.AddListener(CloseStore);
            StoreManager.Instance.InitializeStore();
            // The menu starts with the main panel visible, the store hidden and the camera on.
            CloseStore();

            GameManager.LoadingFinishedEvent += GameManager_LoadingFinishedEvent;

            // When NoAds is already set, the button is hidden and gets no listener.
            if (Values.NoAds)
                noAdsButton.gameObject.SetActive(false);
            else
                noAdsButton.onClick.AddListener(() => {
                    UiManagerNew.Instance.noAdsPopup.SetActive(true);
                });
        }



        private void GameManager_LoadingFinishedEvent()
        {
            if (FirebaseController.RecordOn == false)
                noAdsButton.GetComponent<RectTransform>().anchoredPosition = recordButton.GetComponent<RectTransform>().anchoredPosition;
            
            recordButton.gameObject.SetActive(FirebaseController.RecordOn);
        }

        void OnEnable()
        {

            GameManager.GoldCountChanged += OnGoldCountChanged;
        }

        void OnDisable()
        {

            GameManager.GoldCountChanged -= OnGoldCountChanged;
        }

        void OnDestroy()
        {
            GameManager.LoadingFinishedEvent -= GameManager_LoadingFinishedEvent;
        }

        private void OnGoldCountChanged(int goldCount)
        {
            goldText.text = goldCount.ToString();
        }

        public override void Show(bool value)
        {
            base.Show(value);

            goldText.text = GameManager.Instance.GoldCount.ToString();

            CheckForBonusLevel();

            // The flag is cleared after showing, so the popup appears once each time something
            // sets it.
            if (!GameManager.Instance.showMapPopup) return;
            newMapPopupImage.sprite = UiManagerNew.Instance.worldRecordUi.mapSprites[GetUnlockedMapID()];
            popupPanel.SetActive(true);
            GameManager.Instance.showMapPopup = false;
        }

        /// <summary>
        /// Walks mapList in order and returns the first id - 1 not in the completed set. With
        /// mapList [1, 2, 3] and completed {0}, id 2 gives 1. If every entry is completed it
        /// returns mapList.Count - 1. The result indexes worldRecordUi.mapSprites.
        /// </summary>
        private int GetUnlockedMapID()
        {
            var completedMaps = Values.GetCompletedMapIDs();
            var mapList = GameManager.Instance.mapList;

            foreach(var id in mapList)
            {
                if(!completedMaps.Contains(id - 1))
                    return id - 1;
            }

            return mapList.Count - 1;
        }

        public void CheckForBonusLevel()
        {
            // Bonus mode shows the English or the foreign title by current language and hides the
            // progress bar. Otherwise both titles hide and the bar shows.
            if (GameManager.Instance.ShouldGoBonusMode())
            {
                var langEN = MultiLanguageControl.Instance.CurrentLanguage == Languages.EN;
                bonusLevelTitle.SetActive(langEN);
                bonusLevelTitleForeign.SetActive(!langEN);

                progressBarScript.gameObject.SetActive(false);
            }
            else
            {
                bonusLevelTitle.SetActive(false);
                bonusLevelTitleForeign.SetActive(false);

                progressBarScript.gameObject.SetActive(true);

            }
        }

        public void OpenStore()
        {
            mainPanel.SetActive(false);
            storePanel.SetActive(true);

            mainCamera.enabled = false;
        }

        public void CloseStore()
        {
            mainPanel.SetActive(true);
            storePanel.SetActive(false);

            mainCamera.enabled = true;
        }
        public string GetUserName()
        {
            return nicknameInputField.text;
        }

        /// <summary>
        /// Empties the input list: each pass moves one randomly chosen element to the result, so
        /// the caller's list ends with Count 0. A fixed-size list such as an array throws on
        /// RemoveAt. A new System.Random is made per call.
        /// </summary>
        private static List<T> ShuffleList<T>(IList<T> inputList)
        {
            var randomList = new List<T>();

            var r = new System.Random();
            while(inputList.Count > 0)
            {
                int randomIndex = r.Next(0, inputList.Count);
                randomList.Add(inputList[randomIndex]);
                inputList.RemoveAt(randomIndex);
            }

            return randomList;
        }
    }
}
