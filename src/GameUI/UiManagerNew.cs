/*
 * Holds the screens and their parts. ShowPanel writes the visibility of all seven panels from one
 * UiPanelType, through Show on the panel classes and SetActive on the rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameUI
{
    /// <summary>
    /// Shows one panel at a time and hands lap and elimination notices on to the game-play panel.
    /// </summary>
    public class UiManagerNew : MonoBehaviour
    {
        public enum UiPanelType
        {
            MainMenu,
            Searching,
            GamePlay,
            Finish,
            WorldRecord,
            BonusLoading,
            BonusFinish
        }

        public static UiManagerNew Instance;

        public Camera uiCamera;
        public MainMenuUi mainMenuUi;
        public GameObject searchingPanel;
        /// <summary>
        /// GameManager fills these by runner index, so it needs one for each runner in a search.
        /// </summary>
        public List<SearchingPlayer> searchingPlayers = new List<SearchingPlayer>();
        public GamePlayUi gamePlayUi;
        public GameObject tapToStart;
        public FinishUi finishUi;
        public WorldRecordUi worldRecordUi;
        public BonusLoadingUi bonusLoadingUi;
        public BonusFinishUi bonusFinishUi;
        public GameObject noAdsPopup;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Every panel is set on each call, so the result does not depend on what was shown before.
        /// tapToStart and noAdsPopup are not touched and keep their state.
        /// </summary>
        public void ShowPanel(UiPanelType type)
        {
            mainMenuUi.Show(type == UiPanelType.MainMenu);
            searchingPanel.SetActive(type == UiPanelType.Searching);
            gamePlayUi.Show(type == UiPanelType.GamePlay);
            finishUi.Show(type == UiPanelType.Finish);
            worldRecordUi.Show(type == UiPanelType.WorldRecord);
            bonusLoadingUi.gameObject.SetActive(type == UiPanelType.BonusLoading);
            bonusFinishUi.gameObject.SetActive(type == UiPanelType.BonusFinish);
        }

        public void SetLapCount(int current, int max)
        {
            gamePlayUi.SetLapCount(current, max);
        }

        public void SetEliminatePlayer(int playerID, string playerName, Color color)
        {
            gamePlayUi.SetEliminateInfo(playerID, playerName, color);
        }
    }
}
