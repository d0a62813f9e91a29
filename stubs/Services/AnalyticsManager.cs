// Stand-in for the game's AnalyticsManager (the analytics service): each event logs its name and
// arguments instead of sending them.
using UnityEngine;

public class AnalyticsManager
{
    public static AnalyticsManager instance = new AnalyticsManager();

    public void GameWinEvent(int levelID)
    {
        Log("GameWinEvent " + levelID);
    }

    public void GameLoseEvent(int levelID)
    {
        Log("GameLoseEvent " + levelID);
    }

    public void WorldRecordButtonClicked()
    {
        Log("WorldRecordButtonClicked");
    }

    public void PlayMapForWorldRecord()
    {
        Log("PlayMapForWorldRecord");
    }

    public void RewardedButtonShown()
    {
        Log("RewardedButtonShown");
    }

    public void BonusRewardedButtonClicked()
    {
        Log("BonusRewardedButtonClicked");
    }

    public void BonusRewardedButtonCompleted()
    {
        Log("BonusRewardedButtonCompleted");
    }

    private static void Log(string eventText)
    {
        Debug.Log("Analytics: " + eventText);
    }
}
