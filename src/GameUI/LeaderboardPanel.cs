/*
 * Fills the end-of-race leaderboard for the two game modes from GameManager's finished-player
 * list. It is a serializable plain class, not a component, so its owner must call it. Each finish
 * method first calls SetBoardCount, which shows one row per active player and resizes the board.
 * Rows for players not yet in the finished list are then filled with "?" placeholders.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI
{
    [System.Serializable]
    public class LeaderboardPanel
    {
        public List<LeaderboardItem> leaderBoardItems = new List<LeaderboardItem>();
        public RectTransform leaderBoard;
        public VerticalLayoutGroup leaderBoardLayout;

        public void FixedRaceFinish()
        {
            // Must run first: GetActiveLeaderBoardsCount below counts rows that SetBoardCount has
            // just activated.
            SetBoardCount();
            
            var finishedPlayers = GameManager.Instance.GetFinishedPlayers();
            
            // Fixed-lap order: the finished list maps straight to ranks 1, 2, 3 and so on. The
            // last argument is true for human players.
            for (var i = 0; i < finishedPlayers.Count; i++)
            {
                var rank = i + 1;
                leaderBoardItems[i].SetItem(rank, finishedPlayers[i].GetPlayerName(), !finishedPlayers[i].isAIPlayer);    
            }
            
            // Remaining active rows continue the ranking with "?". For example, with 5 active rows
            // and 3 finished, ranks 4 and 5 show "?". Rows count only if activeInHierarchy is
            // true, so an inactive parent makes this count zero.
            var unknownPlayerCount = GetActiveLeaderBoardsCount() - finishedPlayers.Count;
            for (var i = finishedPlayers.Count; i < finishedPlayers.Count + unknownPlayerCount; i++)
            {
                var rank = i + 1;
                leaderBoardItems[i].SetItem(rank, "?", false);
            }
        }

        public void BattleRoyaleFinished()
        {
            SetBoardCount();
            
            var finishedPlayers = GameManager.Instance.GetFinishedPlayers();

            // Index of the bottom visible row; the finished list is written from the bottom
            // upwards.
            int activeCount = GetActiveLeaderBoardsCount() - 1;

            if (finishedPlayers.Count > 5)
            {
                Debug.LogWarning("finished count more than 5! : " + activeCount);
            }
            
            for (var i = 0; i < finishedPlayers.Count; i++)
            {
                // Battle royale fills from the last place up. With 5 active rows and 2 finished,
                // entry 0 goes to row 4 (rank 5) and entry 1 to row 3 (rank 4).
                var rankInverse = activeCount - i;
                var rank = rankInverse + 1;
                if (rankInverse >= leaderBoardItems.Count)
                {
                    Debug.LogWarning("finishedPlayers.Count: " + finishedPlayers.Count + " -- " + activeCount + " --- " + i
                                     + " ---- " + rank);
                }
                leaderBoardItems[rankInverse].SetItem(rank, finishedPlayers[i].GetPlayerName(), !finishedPlayers[i].isAIPlayer);    
            }

            var unknownPlayerCount = GetActiveLeaderBoardsCount() - finishedPlayers.Count;
            
            // The top rows still without a name get "?" with ranks from 1. In the example above,
            // rows 0 to 2 show ranks 1 to 3.
            for (var i = 0; i < unknownPlayerCount; i++)
            {
                var rank = i + 1;
                if (i >= leaderBoardItems.Count)
                {
                    Debug.LogWarning("unknownPlayerCount, finishedPlayers.Count: " + finishedPlayers.Count + " -- " + activeCount + " --- " + i
                                     + " ---- " + rank);
                }
                leaderBoardItems[i].SetItem(rank, "?", false);
            }
        }

        /// <summary>
        /// Board height = 45 + top padding + spacing between visible rows + the heights of the
        /// visible rows. With 5 players, padding 10, spacing 5 and rows of 50: 45 + 10 + 20 + 250 =
        /// 325. Rows beyond the active player count are hidden.
        /// </summary>
        private void SetBoardCount()
        {
            float sizeYValue = 45f;
            sizeYValue += leaderBoardLayout.padding.top;
            var enabledLeaderboardCount = GameManager.Instance.GetActivePlayerCount();
            sizeYValue += (enabledLeaderboardCount - 1) * leaderBoardLayout.spacing;
            for (int i = 0; i < leaderBoardItems.Count; i++)
            {
                var enabled = i < enabledLeaderboardCount;
                leaderBoardItems[i].gameObject.SetActive(enabled);
                if (enabled)
                {
                    sizeYValue += leaderBoardItems[i].GetComponent<RectTransform>().sizeDelta.y;
                }
            }
            
            leaderBoard.sizeDelta = new Vector2(leaderBoard.sizeDelta.x, sizeYValue);
        }

        private int GetActiveLeaderBoardsCount()
        {
            var activeLeaderBoards =
                leaderBoardItems.FindAll(l => l.gameObject.activeInHierarchy);
            return activeLeaderBoards.Count;
        }
    }
}
