/*
 * Drives the end-of-race screen. Start binds each button to a UserActionOnFinish that is sent to
 * GameManager, and UpdateFinishUi fills the leaderboard and the record texts for the mode that
 * just finished. It then hides every progression button and the triangle marker, and hands
 * UpdateProcessButton to BasicCoroutineHandler, gated on the progress bar's FillAnimRunning flag.
 * UpdateProcessButton shows at most one button based on SeasonManager's GameFinishState and places
 * the triangle from ProgressBarScript's current bar position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameUI
{
	public class FinishUi : UiPanelBase
	{
		public ProgressBarScript progressBarScript;
		public LeaderboardPanel leaderBoardPanel;
		public Button returnToMainMenuButton;

		public Button tryAgainWithoutVideoButton;
		public Button tryAgainVideoButton;
		public Button seasonCompletedButton;
		public Button nextMatchButton;

		public RectTransform triangle;

		public GameObject recordPanel;
		public TMPro.TextMeshProUGUI percentageText, worldRecordSec, personalRecordSec;

		void Start()
		{
			returnToMainMenuButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.Exit);
			});

			// Both try-again buttons send the same TryAgain action; they differ only in when
			// UpdateProcessButton shows them.
			tryAgainWithoutVideoButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.TryAgain);
			});

			tryAgainVideoButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.TryAgain);
			});

			seasonCompletedButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.CompleteSeason);
			});

			nextMatchButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.NextLevel);
			});
		}

		public void UpdateFinishUi(GameManager.GameMode gameMode, int rank)
		{
			switch (gameMode)
			{
				case GameManager.GameMode.battleRoyale:
					leaderBoardPanel.BattleRoyaleFinished();
					break;
				case GameManager.GameMode.fixedLap:
					leaderBoardPanel.FixedRaceFinish();
					break;
			}
			if (FirebaseController.ShowRecordOnFinishUi)
			{
				float timeOfMap = MapRecordManager.Instance.MyRecords.GetTimeOfMap(GameManager.Instance.currentMapIndex);

				worldRecordSec.text = GameManager.Instance.worldRecord.GetWorldRecordDataOfMap(GameManager.Instance.currentMapIndex).ToString("###.##");
				string percentSentence = MultiLanguageControl.Instance.GetText("percentSentence");
				var percentage = GameManager.Instance.worldRecord.GetPercentageOfPersonalRecord(GameManager.Instance.currentMapIndex, timeOfMap);



				// A stored time of zero or less counts as no personal record, so both fields show
				// a dash.
				if (timeOfMap <= 0)
				{
					personalRecordSec.text = "-";
					percentageText.text = "-";
				}
				else
				{
					personalRecordSec.text = timeOfMap.ToString("00.00");
					// Non-English text fills the localized template, with the percentage at "*"
					// and the personal time at "#". English prints the complement instead, so a
					// percentage of 30 reads "Better Than 70% of Racers".
					if (MultiLanguageControl.Instance.CurrentLanguage != Languages.EN)
						percentageText.text = percentSentence.Replace("*", percentage.ToString("##.##")).Replace("#", timeOfMap.ToString("00.00"));     //score is better than %(X) of records.
					else                                                                              
						percentageText.text = "Your Score is Better Than " + (100 - percentage).ToString("##.##") + "% of Racers";
				}
			}
			else
			{
				recordPanel.SetActive(false);
			}

			tryAgainWithoutVideoButton.gameObject.SetActive(false);
			tryAgainVideoButton.gameObject.SetActive(false);
			seasonCompletedButton.gameObject.SetActive(false);
			nextMatchButton.gameObject.SetActive(false);
			triangle.gameObject.SetActive(false);
		

			BasicCoroutineHandler.Instance.WaitUntil(() => progressBarScript.FillAnimRunning, () =>
			{

				// This combination is the one case where UpdateProcessButton would show the video
				// try-again button. Returning here leaves only the main-menu button and keeps the
				// triangle hidden while no rewarded ad is ready.
				if (SeasonManager.Instance.GameFinishState == GameFinishState.Failed && !AdManager.instance.isRewardedReady() && SeasonManager.CurrentStage > 0 && FirebaseController.SeasonRewardedStatus)
				{
					return;
				}
				UpdateProcessButton();
			});
		}

		private void UpdateProcessButton()
		{
			triangle.gameObject.SetActive(true);
			// Clearing before re-adding Exit stops handlers from stacking over repeated finishes
			// and drops an earlier CompleteSeason binding. The SeasonCompleted case swaps it
			// again.
			returnToMainMenuButton.onClick.RemoveAllListeners();
			returnToMainMenuButton.onClick.AddListener(() =>
			{
				GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.Exit);
			});

			switch (SeasonManager.Instance.GameFinishState)
			{
				case GameFinishState.Failed:
					// A failure on stage 0, or with the rewarded flag off, offers a free retry. A
					// later stage with the flag on offers the video retry and reports that to
					// analytics.
					if (SeasonManager.CurrentStage == 0 || !FirebaseController.SeasonRewardedStatus)
					{
						tryAgainWithoutVideoButton.gameObject.SetActive(true);
					}
					else if (SeasonManager.CurrentStage > 0)
					{
						tryAgainVideoButton.gameObject.SetActive(true);
						AnalyticsManager.instance.RewardedButtonShown();
					}

					break;
				case GameFinishState.LevelCompleted:
					nextMatchButton.gameObject.SetActive(true);

					break;
				case GameFinishState.SeasonCompleted:
					seasonCompletedButton.gameObject.SetActive(true);
					returnToMainMenuButton.onClick.RemoveAllListeners();
					returnToMainMenuButton.onClick.AddListener(() =>
					{
						GameManager.Instance.SetUserActionOnFinish(UserActionOnFinish.CompleteSeason);
					});

					break;
			}

			var position = triangle.position;
			// Only x changes, so the triangle keeps its laid-out height but lines up with the gap
			// after the newest filled segment.
			position.x = progressBarScript.GetCurrentBarPosition().x;
			triangle.position = position;
		}
	}
}
