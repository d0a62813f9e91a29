/*
 * Keeps the in-race HUD current. Show decides which panels appear from the game mode and
 * FirebaseController flags, and resets the lap, gold and timer texts. GameManager's gold event,
 * and in record mode only MapRecordManager's time event, push later updates, while outside callers
 * set lap and elimination lines through SetLapCount and SetEliminateInfo.
 */
using TMPro;
using UnityEngine;

namespace GameUI
{
	public class GamePlayUi : UiPanelBase
	{
		public GameObject lapGo;
		public TextMeshProUGUI lapText;
		public GameObject eliminateGo;
		public TextMeshProUGUI eliminateText;
		public GameObject goldPanel;
		public TextMeshProUGUI goldText;
		public GameObject timePanel;
		public TextMeshProUGUI timeText;
		public FinalLapTextAnim finalLapTextAnim;
		int lastPlayerID;
		void Start()
		{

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
			// The time handler is added only in Show, so it is removed here as well as in Show for
			// non-record modes.
			MapRecordManager.Instance.OnTimeChanged -= Instance_OnTimeChanged;
		}

		private void OnGoldCountChanged(int goldCount)
		{
			goldText.text = goldCount.ToString();
		}


		public override void Show(bool value)
		{
			base.Show(value);
			// Laps show in fixed-lap races or when ShowLapOnBR is set, but bonus mode with fewer
			// than 2 laps hides them.
			lapGo.SetActive(GameManager.Instance.gameMode == GameManager.GameMode.fixedLap || FirebaseController.ShowLapOnBR);

			if (GameManager.Instance.IsInBonusMode() && FirebaseController.LapCountOnBonus < 2) lapGo.SetActive(false);

			SetLapCount(0, GameManager.Instance.lapCount);
			eliminateGo.SetActive(false);

			lastPlayerID = -1;
			goldText.text = GameManager.Instance.GoldCount.ToString();

			goldPanel.SetActive(FirebaseController.InGameGold || GameManager.Instance.IsInBonusMode());

			timePanel.SetActive(GameManager.Instance.IsInRecordMode());

			if (GameManager.Instance.IsInRecordMode())
			{
				timeText.text = "00.00";
				// Removed first, so a show repeated in record mode keeps one handler.
				MapRecordManager.Instance.OnTimeChanged -= Instance_OnTimeChanged;
				MapRecordManager.Instance.OnTimeChanged += Instance_OnTimeChanged;
			}
			else
			{
				MapRecordManager.Instance.OnTimeChanged -= Instance_OnTimeChanged;
			}
		}

		private void Instance_OnTimeChanged(float time)
		{
			timeText.text = time.ToString("00.00");
		}

		/// <summary>
		/// current is zero-based: SetLapCount(0, 3) shows "1/3", SetLapCount(2, 3) shows the
		/// localized final-lap text and starts its animation, and SetLapCount(3, 3) changes
		/// nothing.
		/// </summary>
		public void SetLapCount(int current, int max)
		{
			current++;
			if (current > max) return;

			lapText.text = current + "/" + max;

			if (max == current)
			{
				lapText.text = MultiLanguageControl.Instance.GetText("finalLap");
				// In bonus runs with fewer than 2 laps the final-lap text still shows, but the
				// animation is skipped.
				if (GameManager.Instance.IsInBonusMode() && FirebaseController.LapCountOnBonus < 2) return;

				finalLapTextAnim.StartAnimation();
			}
		}

		public void SetEliminateInfo(int playerID, string playerName, Color color)
		{
			lastPlayerID = playerID;
			string nameRGB = ColorUtility.ToHtmlStringRGB(color);
			eliminateGo.SetActive(true);
			// Wraps the name in a TextMeshPro color tag, for example pure red gives
			// "<color=#FF0000>name</color>", which then replaces "*" in the localized template.
			string text = "<color=#" + nameRGB + ">" + playerName + "</color>";

			eliminateText.text = MultiLanguageControl.Instance.GetText("eliminateText").Replace("*", text);
		}
	}
}
