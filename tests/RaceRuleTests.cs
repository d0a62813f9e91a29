using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of a race in the host's scene: laps and finishing, the leaderboard, rank marks,
/// jumps and area forces, the coin pool and the AI runners' trigger choices.
/// </summary>
public class RaceRuleTests : GameTest
{
    private static Controller Runner(int index) => GameManager.Instance.players[index];

    /// <summary>
    /// Starts the host and plays until the level is made and waits for the start tap.
    /// </summary>
    private void MakeLevel(GameManager.GameMode mode = GameManager.GameMode.fixedLap)
    {
        Start("wait 4");
        GameManager.Instance.defaultGameMode = mode;
        Run("click playButton", "wait 3");
    }

    private static void Laps(Controller runner, int count)
    {
        for (int i = 0; i < count; i++)
            runner.OnLapFinished(Find<LevelFinish>("finish"));
    }

    private static bool Wears(Controller runner, string mark) =>
        runner.GetCurrentAnim().GetComponentsInChildren<Transform>(true).First(t => t.name == mark).gameObject.activeSelf;

    private static LeaderboardItem Row(int index) => Find<LeaderboardItem>("leaderboardRow" + index);

    private static void AssertRow(int index, string name, bool mine)
    {
        Assert.Equal((index + 1 + ".", name), (Row(index).rankText.text, Row(index).playerNameText.text));
        Assert.Equal(mine ? Row(index).firstPlayerBgColor : Row(index).defaultBgColor, Row(index).GetComponent<UnityEngine.UI.Image>().color);
    }

    [Fact]
    public void AFixedLapRaceFinishesInCrossingOrderAfterTheLastLap()
    {
        MakeLevel();
        Run("tap", "wait 0.5");
        // The fastest runner leads with the crown; in a fixed-lap race the last wears no skull.
        Assert.True(Wears(Runner(4), "crown"));
        Assert.False(Wears(Runner(1), "skull") || Wears(Runner(1), "crown"));

        Laps(Runner(2), 3);
        Laps(Runner(0), 2);
        Laps(Runner(1), 3);
        Laps(Runner(2), 1);
        Assert.Equal(new[] { Runner(2), Runner(1) }, GameManager.Instance.GetFinishedPlayers());

        Laps(Runner(0), 1);
        Assert.Equal(new[] { Runner(2), Runner(1), Runner(0) }, GameManager.Instance.GetFinishedPlayers());
        Assert.True(Find<Transform>("finishPanel").gameObject.activeInHierarchy);
    }

    [Fact]
    public void BattleRoyaleOutsTheLastLiveRunnerEachLeaderLapAndFillsTheBoardBottomUp()
    {
        MakeLevel(GameManager.GameMode.battleRoyale);
        Run("tap", "wait 1");
        Assert.Equal(4, GameManager.Instance.lapCount);
        // Speeds: the last runner (index 4) leads, the first AI (index 1) is last.
        Assert.True(Wears(Runner(4), "crown"));
        Assert.True(Wears(Runner(1), "skull"));
        Assert.False(Wears(Runner(0), "skull") || Wears(Runner(0), "crown"));

        Laps(Runner(4), 1);
        Assert.False(Runner(1).IsPlayerAlive());
        Laps(Runner(3), 1);
        Assert.Equal(new[] { Runner(1) }, GameManager.Instance.GetFinishedPlayers());

        Run("wait 0.2");
        Laps(Runner(4), 1);
        Run("wait 0.2");
        Laps(Runner(4), 1);
        Assert.Equal(new[] { Runner(1), Runner(2), Runner(0) }, GameManager.Instance.GetFinishedPlayers());
        Assert.True(Find<Transform>("finishPanel").gameObject.activeInHierarchy);
        AssertRow(4, Runner(1).GetPlayerName(), false);
        AssertRow(3, Runner(2).GetPlayerName(), false);
        AssertRow(2, Runner(0).GetPlayerName(), true);
        AssertRow(1, "?", false);
        AssertRow(0, "?", false);

        Laps(Runner(4), 1);
        Assert.Equal(new[] { Runner(1), Runner(2), Runner(0), Runner(3), Runner(4) }, GameManager.Instance.GetFinishedPlayers());
        Assert.Equal("Dance", Runner(4).GetCurrentAnim().CurrentState);
    }

    [Fact]
    public void JumpsAreRefusedWhenNotRacingOnAZiplineOrWithoutAJumpLeftAndAreaForcesNeverStack()
    {
        MakeLevel();
        var player = Runner(0);
        Assert.False(player.Jump());
        Run("tap", "wait 0.5");

        Assert.True(player.Jump());
        Assert.True(player.Jump());
        Assert.False(player.Jump());
        Assert.True(Runner(1).Jump());
        Assert.False(Runner(1).Jump());
        Runner(2).UpdateState(PlayerState.OnZipline);
        Assert.False(Runner(2).Jump());

        Run("wait 1.5");
        Assert.Equal(PlayerState.OnGround, player.GetState());
        player.ApplyAreaForce(1.5f, 2f, false);
        player.ApplyAreaForce(3f, 3f, true);
        Assert.Equal((1.5f, 24f, false), (player.GetSpeedMultiplier(), player.GetJumpPower(), player.GetWallDirectionState()));
        Assert.True(player.Jump());
        Assert.False(player.Jump());
        player.ResetAreaForce();
        player.ResetAreaForce();
        Assert.Equal((1f, 12f), (player.GetSpeedMultiplier(), player.GetJumpPower()));

        // A new multiplier under an area force undoes the area first.
        player.ApplyAreaForce(1.5f, 2f, false);
        player.UpdateSpeedMultiplier(2f);
        Assert.Equal((2f, 12f, false), (player.GetSpeedMultiplier(), player.GetJumpPower(), player.IsAreaForceApplyed()));
    }

    [Fact]
    public void CoinsAreReusedFromThePool()
    {
        MakeLevel();
        var coins = UnityEngine.Object.FindObjectsOfType<Coin>();

        CoinManager.instance.CreateLevelCoins();
        Assert.Equal(coins.ToHashSet(), UnityEngine.Object.FindObjectsOfType<Coin>().ToHashSet());
        Assert.Equal(3, Resources.FindObjectsOfTypeAll<Coin>().Length);
    }

    private static GameObject Mark(float x, Action<TriggerInfo> flags)
    {
        var mark = new GameObject("testMark" + x) { layer = 11 };
        mark.transform.position = new Vector3(x, 0, 200);
        var box = mark.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 4, 4);
        flags(mark.AddComponent<TriggerInfo>());
        return mark;
    }

    /// <summary>
    /// Moves the waiting AI runner (its race not started, so it doesn't act) to x for two frames,
    /// so that a physics step sees it there.
    /// </summary>
    private static void MoveTo(AIPlayerNew ai, float x)
    {
        ai.transform.position = new Vector3(x, 0, 200);
        Host.RunFrames(2);
    }

    [Fact]
    public void AiRunnersChooseByTheirTriggerMarks()
    {
        MakeLevel();
        var ai = Runner(1).GetComponent<AIPlayerNew>();

        // Best way: replaces the optional roll, and always arms the second jump.
        ai.SetAIHardnessLevel(100);
        Mark(100, t => t.isOptional = true);
        Mark(110, t => t.isOptional = t.isBestWay = true);
        MoveTo(ai, 100);
        Assert.False(ai.onUpdate);
        MoveTo(ai, 110);
        Assert.True(ai.onUpdate);
        ai.SetAIHardnessLevel(0);
        Mark(120, t => t.isBestWay = t.isDoubleJump = true);
        MoveTo(ai, 120);
        Assert.True(ai.isDoubleJumpActive);

        // A mandatory double jump is always taken after level 14; before, hardness 0 takes it
        // 1 time in 101 (the seed's roll doesn't).
        Mark(130, t => t.isDoubleJump = true);
        UnityEngine.Random.InitState(6);
        GameManager.Instance.currentMapIndex = 13;
        MoveTo(ai, 130);
        Assert.False(ai.isDoubleJumpActive);
        MoveTo(ai, 0);
        GameManager.Instance.currentMapIndex = 14;
        MoveTo(ai, 130);
        Assert.True(ai.isDoubleJumpActive);

        // A trap catches an easy runner (99 in 100; the seed's roll does) on the first lap only.
        Mark(140, t => t.isTrap = true);
        UnityEngine.Random.InitState(6);
        MoveTo(ai, 140);
        Assert.True(ai.onUpdate);
        MoveTo(ai, 0);
        Laps(Runner(1), 1);
        MoveTo(ai, 140);
        Assert.False(ai.onUpdate);

        // Leaving an older overlapping mark keeps the newer one's climb.
        Mark(150, t => t.isDelayedJump = true);
        Mark(151, t => t.isClimbingUp = t.isDelayedJump = true);
        MoveTo(ai, 148.5f);
        MoveTo(ai, 150.5f);
        MoveTo(ai, 152.5f);
        Assert.True(ai.isClimbingUp && ai.onUpdate && ai.reactionFreezeTime > 0);
        MoveTo(ai, 160);
        Assert.False(ai.isClimbingUp || ai.onUpdate);
        Assert.Equal(0, ai.reactionFreezeTime);

        // A swing mark acts once in 10 s, and each entry within them starts the 10 s again.
        Mark(170, t => { t.isSwing = true; t.swingCooldownTime = 10; });
        foreach (var (wait, acts) in new[] { (0f, true), (6f, false), (6f, false), (10.5f, true) })
        {
            ai.onUpdate = false;
            MoveTo(ai, 0);
            Run("wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
            MoveTo(ai, 170);
            Assert.Equal(acts, ai.onUpdate);
        }
    }
}
