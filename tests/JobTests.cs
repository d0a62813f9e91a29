/*
 * Tests that drive the game's scene through the host's text commands, with each Fact checking one
 * job. Start restarts the scene and Run continues the scene that is already running. The commands
 * are "wait", "click", "tap", "type", "key", "call" and "show", and the tests check what those
 * commands print. They also check objects found by name, PlayerPrefs values and static singletons
 * such as GameManager.Instance. PlayerPrefs written before Start reach the fresh scene, and prefs
 * written by one Start stay for a later Start in the same test. Since singletons and prefs are
 * static, the tests run one at a time, as set in GameTest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameUI;
using PlatformEffectorManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of shared/DESIGN.md, each driving the host's scene by its commands and frames.
/// </summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Waits 4 s so loading is over, then opens the settings panel and turns on its one-player
    /// toggle. Start(Solo) and SoloRace both rely on this being the first step.
    /// </summary>
    private static readonly string[] Solo = { "wait 4", "call settingsPanel SetActive true", "call settingsPanel OnePlayerToggle true" };

    /// <summary>
    /// players[0] is the human runner: Job03 finds the typed nickname on it, and Job07 finds it in
    /// search slot 0.
    /// </summary>
    private static Controller Player => GameManager.Instance.players[0];

    private static List<Controller> Runners => GameManager.Instance.GetActivePlayers();

    /// <summary>
    /// Job11 and Job12 read this list in order: the player, who finishes last, is Out.Last(), and
    /// leaderboard rows are built from its indexes.
    /// </summary>
    private static List<Controller> Out => GameManager.Instance.GetFinishedPlayers();

    /// <summary>
    /// A non-null result from Host.Find(name, false) counts as the object being shown;
    /// Find&lt;T&gt; passes true and is used to reach objects by name whatever their state.
    /// </summary>
    private static bool Active(string name) => Host.Find(name, false) != null;

    private static string Text(string name) => Find<TMP_Text>(name).text;

    /// <summary>Whether the runner's character shows the mark (crown or skull).</summary>
    private static bool Wears(Controller runner, string mark) => runner.GetComponentsInChildren<Transform>().Any(t => t.name == mark);

    /// <summary>
    /// Reads an instance field, public or private, by reflection. GetField gives null for an
    /// unknown name, so a misspelt name fails with a NullReferenceException and not with an
    /// assertion.
    /// </summary>
    private static object Field(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

    /// <summary>
    /// eulerAngles.z lies in [0, 360), so this maps it into (-180, 180]: a swing tilted 60° the
    /// other way reads 300 and becomes -60.
    /// </summary>
    private static float Z(Transform t) => t.eulerAngles.z > 180 ? t.eulerAngles.z - 360 : t.eulerAngles.z;

    /// <summary>
    /// Joins the four cells of a record row with spaces, giving for example "Map 1 14.50 20.00
    /// %41.18" in Job17.
    /// </summary>
    private static string Row(RecordMapItem r) =>
        $"{r.mapTitle.text} {r.worldRecordSecond.text} {r.personalRecordSecond.text} {r.percentage.text}";

    private static RecordMapItem[] RecordRows() =>
        Find<WorldRecordUi>("worldRecordPanel").gridParent.GetComponentsInChildren<RecordMapItem>();

    /// <summary>Runs frames, one at a time, until the condition holds (at most the given seconds).</summary>
    private void Until(Func<bool> condition, float seconds = 30)
    {
        // Checks the condition before every frame of 0.0167 s, for at most seconds × 60 frames
        // (1800 by default, a little over 30 s). A condition that is still false at the end fails
        // the final assert.
        for (int frame = 0; !condition() && frame < seconds * 60; frame++)
            Run("wait 0.0167");
        Assert.True(condition());
    }

    /// <summary>Starts a five-runner race after the given commands.</summary>
    private string Race(params string[] before) => Start(before.Concat(new[] { "click playButton", "wait 3", "tap" }).ToArray());

    /// <summary>Starts a one-player race (one the player wins), then runs the given commands.</summary>
    private string SoloRace(params string[] after) => Start(Solo.Concat(new[] { "click playButton", "wait 1", "tap" }).Concat(after).ToArray());

    /// <summary>
    /// Loading dots are checked by time since start: one dot at 0.5 s, two at 1.5 s and three at
    /// 2.5 s. The menu text is still absent at 2.5 s.
    /// </summary>
    [Fact]
    public void Job01_Loading()
    {
        string first = Start("wait 0.5", "show"), second = Run("wait 1", "show"), third = Run("wait 1", "show");
        Assert.Contains("loadingText: Loading.\n", first);
        Assert.Contains("loadingText: Loading..\n", second);
        Assert.Contains("loadingText: Loading...\n", third);
        Assert.DoesNotContain("currentSeasonText", third);

        // At 3.15 s the loading panel is half faded (alpha between 0.05 and 0.95) while the main
        // menu already shows season 1 and no gold from the cleared prefs.
        string menu = Run("wait 0.65", "show");
        Assert.InRange(Find<Image>("loadingPanel").color.a, 0.05f, 0.95f);
        Assert.Contains("currentSeasonText: 1", menu);
        Assert.Contains("goldText: 0", menu);
        Assert.True(Active("mainPanel"));
        Assert.False(Active("gamePlay") || Active("finishPanel") || Active("worldRecordPanel") || Active("bonusFinish"));

        Run("wait 0.5");
        // Find with true still gives null, so by 3.65 s the loading panel has been removed and not
        // just hidden.
        Assert.Null(Host.Find("loadingPanel", true));
    }

    [Fact]
    public void Job02_Language()
    {
        // Each tuple gives LANG, the expected font prefix, the tap text and the loading word.
        // Turkish uses the EN font, and the unknown "xx" falls back to English. Start restarts the
        // scene every round, so each language is read afresh.
        foreach (var (lang, font, tap, loading) in new[]
                 {
                     ("tr_TR.UTF-8", "EN", "Başlamak için dokun", "Yükleniyor"), ("ru_RU.UTF-8", "RU", "Нажмите, чтобы начать", "Загрузка"),
                     ("zh_CN.UTF-8", "ZH", "点击开始", "加载中"), ("ja_JP.UTF-8", "JA", "タップしてスタート", "読み込み中"),
                     ("ko_KR.UTF-8", "KO", "탭하여 시작", "로딩 중"), ("xx_YY.UTF-8", "EN", "Tap to start", "Loading")
                 })
        {
            Environment.SetEnvironmentVariable("LANG", lang);
            string shown = Start("wait 0.5", "show");
            Assert.Contains("tapToStartText: " + tap + "\n", shown);
            Assert.Contains("loadingText: " + loading + ".\n", shown);
            Assert.Equal(font + " font", Find<TMP_Text>("tapToStartText").font.name);
            Assert.Equal(font + " font", Find<TMP_Text>("searchSlotName0").font.name);
        }

        // The Turkish final lap pops its own text, not the English letters.
        Environment.SetEnvironmentVariable("LANG", "tr_TR.UTF-8");
        SoloRace();
        // A lap count of 2 means two laps are done and the final lap has begun.
        Until(() => Player.GetLapCount() == 2);
        Assert.Contains("finalLapText: SON TUR\n", Run("wait 0.5", "show"));
        Assert.Equal(0f, Find<Transform>("finalLapLetter0").localScale.x);
    }

    [Fact]
    public void Job03_Nickname()
    {
        Start("wait 4", "type nicknameInputField Ada");
        Assert.Equal("Ada", PlayerPrefs.GetString("PlayerName"));

        // The second Start restarts the scene, so the name now comes only from the saved
        // PlayerName pref. The test expects it in the input field, on the runner's label, in
        // search slot 0 and in the printed runner line.
        string shown = Start("wait 4", "click playButton", "wait 3", "show");
        Assert.Equal("Ada", Find<TMP_InputField>("nicknameInputField").text);
        Assert.Equal("Ada", Player.GetComponentsInChildren<TMP_Text>(true).Single(t => t.name == "nameField").text);
        Assert.Equal("Ada", Text("searchSlotName0"));
        Assert.Contains("runner Ada at", shown);
    }

    [Fact]
    public void Job04_Gold()
    {
        PlayerPrefs.SetInt("GoldCount", 7);
        Assert.Contains("goldText: 7\n", Start("wait 4", "show"));

        // Setting GoldCount on the live GameManager is expected to update goldText at the next
        // show, without a restart.
        GameManager.Instance.GoldCount = 12;
        Assert.Contains("goldText: 12\n", Run("show"));
    }

    [Fact]
    public void Job05_Store()
    {
        // Character 2, T-shirt 1 and animation 3 should show up in the store model as character id
        // 2, texture "color1" and the DanceType parameter 3.
        PlayerPrefs.SetInt("CharacterInUse", 2);
        PlayerPrefs.SetInt("TshirtInUse", 1);
        PlayerPrefs.SetInt("AnimationInUse", 3);
        Start("wait 4", "click openStoreButton");
        var camera = Find<Camera>("Main Camera");
        Assert.True(Active("storePanel"));
        // Opening the store is expected to hide the main panel and turn off the main camera;
        // closing the store restores both.
        Assert.False(Active("mainPanel") || camera.enabled);

        var model = Find<StoreModelScript>("storeModel");
        var shown = model.characters.Single(c => c.gameObject.activeSelf);
        Assert.Equal(2, shown.id);
        Assert.Equal("color1", model.material.mainTexture.name);
        Assert.Equal("Dance Tree", shown.GetAnim().CurrentState);
        // Animator parameters are private, so they are read through Field. SetFloat stores the
        // value boxed as a float, which is why 3f is compared and not 3.
        Assert.Equal(3f, ((Dictionary<string, object>)Field(shown.GetAnim(), "parameters"))["DanceType"]);

        Run("click closeStoreButton");
        Assert.True(Active("mainPanel") && camera.enabled);
        Assert.False(Active("storePanel"));
    }

    [Fact]
    public void Job06_NoAds()
    {
        Start("wait 4");
        Assert.True(Active("noAdsButton"));
        Assert.False(Active("noAdsPopup"));
        Run("click noAdsButton");
        Assert.True(Active("noAdsPopup"));
    }

    [Fact]
    public void Job07_Search()
    {
        // At 0.1 s into the search only slot 0 is filled, with the default name "Player" because
        // the prefs are empty.
        Start("wait 4", "click playButton", "wait 0.1");
        Assert.True(Active("searchingPanel"));
        Assert.Equal("Player", Text("searchSlotName0"));
        Assert.Equal("", Text("searchSlotName1"));
        AssertAiSkins();

        // After 2.6 s all five slots follow the runner order. Slots 1 to 4 carry four AI names
        // from aiNames, and each slot shows its runner's character.
        string shown = Run("wait 2.5", "show");
        var names = Enumerable.Range(0, 5).Select(i => Text("searchSlotName" + i)).ToList();
        Assert.Equal(Runners.Select(r => r.GetPlayerName()), names);
        Assert.Equal(4, names.Skip(1).Intersect(GameManager.Instance.aiNames).Count());
        for (int i = 0; i < 5; i++)
            Assert.Equal(Runners[i].GetActiveCharacterId(), Find<SearchingPlayer>("searchSlot" + i).characters.Single(c => c.gameObject.activeSelf).id);

        var level = UnityEngine.Object.FindObjectsOfType<Level>().Single();
        Assert.All(Runners, r => Assert.Equal(level.GetStartPosition(), r.transform.position));
        Assert.Contains("tapToStartText: Tap to start", shown);

        // Four of six colours each search: the worn one would be drawn two times in three.
        for (int search = 0; search < 8; search++)
        {
            // StartSearching is called directly eight times to redraw the AI skins without
            // restarting the scene.
            Run("call GameManager StartSearching");
            AssertAiSkins();
        }
    }

    private static void AssertAiSkins()
    {
        // Players 1 to 4 are the AI runners. Four distinct non-null textures mean no two AI
        // runners share a colour. Distinct compares textures by reference, since Object.Equals is
        // ReferenceEquals.
        var skins = GameManager.Instance.players.Skip(1).Select(p => ((Material)Field(p, "playerMaterial")).mainTexture).ToList();
        Assert.Equal(4, skins.Where(s => s != null).Distinct().Count());
        Assert.DoesNotContain(StoreManager.Instance.TshirtInUse(), skins);
    }

    [Fact]
    public void Job08_Race()
    {
        // Runners wait at the start, x 0, after the search until the first tap. After that tap and
        // 1 s, each runner is past x 2.
        Start("wait 4", "click playButton", "wait 3", "wait 1");
        Assert.All(Runners, r => Assert.Equal(0, r.transform.position.x));
        Run("tap", "wait 1");
        Assert.All(Runners, r => Assert.True(r.transform.position.x > 2));

        // The second tap jumps. 0.2 s later the player is in the air above y 0.5, and only the
        // third tap counts as the double jump.
        Run("tap", "wait 0.2");
        Assert.Equal(PlayerState.OnAir, Player.GetState());
        Assert.True(Player.transform.position.y > 0.5f);
        Assert.False(Player.IsDoubleJumped());
        Run("tap");
        Assert.True(Player.IsDoubleJumped());

        // Each AI runner's first jump is at the plain mark (x 15), none before it.
        var jumpedAt = new Dictionary<Controller, float>();
        Until(() =>
        {
            // Only the x of each AI runner's first airborne frame is kept, because runners already
            // in the dictionary are skipped.
            foreach (var ai in Runners.Skip(1).Where(ai => ai.GetState() == PlayerState.OnAir && !jumpedAt.ContainsKey(ai)))
                jumpedAt[ai] = ai.transform.position.x;
            return jumpedAt.Count == 4;
        }, 4);
        // The range 14.5 to 17 leaves room for the frame step and for the delay between the jump
        // and the OnAir state.
        Assert.All(jumpedAt.Values, x => Assert.InRange(x, 14.5f, 17f));
    }

    [Fact]
    public void Job09_Laps()
    {
        Start(Solo);
        // Lap text starts at 1/3. After the first lap the player is back near the start (x below
        // 2) and the text reads 2/3.
        Assert.Contains("lapText: 1/3\n", Run("click playButton", "wait 1", "tap", "show"));
        Until(() => Player.GetLapCount() == 1);
        Assert.True(Player.transform.position.x < 2);
        Assert.Contains("lapText: 2/3\n", Run("show"));

        // The final-lap letters pop up one after another, then go down again.
        Transform first = Find<Transform>("finalLapLetter0"), last = Find<Transform>("finalLapLetter7");
        // Before the final lap each letter's scale is 0.
        Assert.Equal(0f, first.localScale.x);
        Until(() => Player.GetLapCount() == 2);
        Assert.Contains("lapText: FINAL LAP\n", Run("show"));
        // 0.4 s into the final lap the first letter is full size and letter 7 is still hidden. It
        // is full by 1.1 s and hidden again by 3.1 s.
        Run("wait 0.4");
        Assert.Equal((1f, 0f), (first.localScale.x, last.localScale.x));
        Run("wait 0.7");
        Assert.Equal(1f, last.localScale.x);
        Run("wait 2");
        Assert.Equal(0f, last.localScale.x);
    }

    [Fact]
    public void Job10_Ranks()
    {
        // ChangeGameMode true selects battle royale, as Job20 checks, and the indicator status
        // turns on the crown and skull marks.
        Race("wait 4", "call settingsPanel SetActive true", "call settingsPanel ChangeIndicatorStatus true", "call settingsPanel ChangeGameMode true");
        var finish = UnityEngine.Object.FindObjectsOfType<Level>().Single().finishPosition.position;
        // Ranks are checked at 1.5 s, one frame later and 1 s after that, always against the order
        // of distance to the finish. Rank 1 must wear only the crown, rank 5 only the skull, and
        // ranks 2 to 4 neither.
        foreach (var wait in new[] { "wait 1.5", "wait 0.0167", "wait 1" })
        {
            Run(wait);
            var order = Runners.OrderBy(r => Vector3.Distance(r.transform.position, finish)).ToList();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, order.Select(r => r.GetPlayerRank()));
            Assert.True(Wears(order[0], "crown") && !Wears(order[0], "skull"));
            Assert.True(Wears(order[4], "skull") && !Wears(order[4], "crown"));
            Assert.All(order.Skip(1).Take(3), r => Assert.False(Wears(r, "crown") || Wears(r, "skull")));
        }
    }

    [Fact]
    public void Job11_FixedLapFinish()
    {
        // With the AI at level 30 at least one AI runner finishes first, and the finish panel
        // opens when the player, who is last in Out, crosses.
        PlayerPrefs.SetInt("CurrentAILevel", 30);
        Race("wait 4");
        Until(() => Active("finishPanel"));
        Assert.Same(Player, Out.Last());
        Assert.True(Out.Count > 1);
        Run("wait 0.1");
        string shown = Run("show");
        for (int i = 0; i < 5; i++)
            Assert.Contains($"rowName{i}: {(i < Out.Count ? Out[i].GetPlayerName() : "?")}\n", shown);
        // The player's row, the last finisher's index, is yellow; the winner's row 0 stays white,
        // with rank "1." and the crown.
        Assert.Equal(Color.yellow, Find<Image>("leaderboardRow" + (Out.Count - 1)).color);
        Assert.Equal(Color.white, Find<Image>("leaderboardRow0").color);
        Assert.Equal("1.", Find<LeaderboardItem>("leaderboardRow0").rankText.text);
        Assert.True(Find<LeaderboardItem>("leaderboardRow0").crownImage.gameObject.activeSelf);
        // 45 + top padding 5 + four gaps of 10 + five rows of 60.
        Assert.Equal(390, Find<RectTransform>("leaderboard").sizeDelta.y);
        // World record 14.5 for map 0 and no personal best, because the prefs were cleared.
        Assert.Contains("worldRecordSec: 14.5\npersonalRecordTitle: Personal best\npersonalRecordSec: -\npercentageText: -\n", shown);
        // At stage 0 a loss offers only the plain retry. Job13 shows that from stage 1 on the
        // retry costs a rewarded ad.
        Assert.Equal(new[] { "tryAgainButton" },
            new[] { "tryAgainButton", "tryAgainVideoButton", "seasonCompletedButton", "nextMatchButton" }.Where(Active));
        // The loss takes the AI level from 30 to 25; Job14 sees the same drop of 5 from 100 to 95.
        Assert.Equal(25, AILevels.Instance().CurrentAILevel);
    }

    [Fact]
    public void Job12_BattleRoyale()
    {
        Race("wait 4", "call settingsPanel SetActive true", "call settingsPanel ChangeEliminatePlayerStatus true", "call settingsPanel ChangeGameMode true");
        Controller last = null;
        // The last-ranked runner is sampled on every frame until the first elimination, so last is
        // the runner that was last just before someone went out.
        Until(() =>
        {
            if (Out.Count == 0)
                last = Runners.OrderBy(r => r.GetPlayerRank()).Last();
            return Out.Count == 1;
        });
        Assert.Same(last, Out[0]);
        // The eliminated runner's animation object is hidden and its dieFx plays, matching
        // Player.Die in Job26.
        Assert.False(Out[0].GetCurrentAnim().gameObject.activeSelf);
        Assert.True(Out[0].GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "dieFx").isPlaying);
        var next = Runners.Except(Out).OrderBy(r => r.GetPlayerRank()).Last();
        // The warning names the next-to-last remaining runner, wrapped in a rich-text colour tag
        // built from its playerColor as six hex digits.
        Assert.Equal($"<color=#{ColorUtility.ToHtmlStringRGB(next.playerColor)}>{next.GetPlayerName()}</color> will be out!", Text("eliminateText"));

        Until(() => Active("finishPanel"));
        Assert.Same(Player, Out.Last());
        string shown = Run("wait 0.1", "show");
        // Rows are filled in reverse: the first runner out, Out[0], sits at rowName4, and the last
        // one out before the player sits higher up.
        for (int i = 0; i < 5; i++)
            Assert.Contains($"rowName{4 - i}: {(i < Out.Count ? Out[i].GetPlayerName() : "?")}\n", shown);

        // The race goes on after the panel until all five are out; the last survivor, Out[4],
        // dances with its animation object shown.
        Until(() => Out.Count == 5);
        Assert.Equal("Dance", Out[4].GetCurrentAnim().CurrentState);
        Assert.True(Out[4].GetCurrentAnim().gameObject.activeSelf);

        // Alone, the player wins at the first crossing and nobody dies.
        Start(Solo.Concat(new[] { "call settingsPanel ChangeGameMode true", "click playButton", "wait 1", "tap" }).ToArray());
        Until(() => Out.Count == 1);
        Assert.Equal("Dance", Player.GetCurrentAnim().CurrentState);
        Assert.True(Player.GetCurrentAnim().gameObject.activeSelf);
        Run("wait 0.1");
        Assert.True(Active("finishPanel"));
        // The solo win moves the season stage from 0 to 1.
        Assert.Equal(1, SeasonManager.CurrentStage);
    }

    [Fact]
    public void Job13_Season()
    {
        // A loss past stage 0: the retry costs a rewarded ad and keeps the stage; exit clears it.
        PlayerPrefs.SetInt("CurrentStage", 1);
        Race("wait 4");
        Until(() => Active("tryAgainVideoButton"));
        Assert.False(Active("tryAgainButton") || Active("nextMatchButton"));
        // The click must print the rewarded ad line and must leave the stage at 1.
        Assert.Contains("Ad: rewarded shown", Run("click tryAgainVideoButton"));
        Assert.Equal(1, SeasonManager.CurrentStage);
        // 3 s and a tap start the retried race; the runner loses again, and returning to the main
        // menu resets the stage to 0.
        Run("wait 3", "tap");
        Until(() => Active("tryAgainVideoButton"));
        Run("click returnToMainMenuButton");
        Assert.Equal(0, SeasonManager.CurrentStage);

        // Wins: a bar part fills, then next match; the last stage's win completes the season.
        PlayerPrefs.SetInt("CurrentStage", 1);
        // GameCount 3 brings up the bonus level in Job16, so 0 keeps this a normal race.
        PlayerPrefs.SetInt("GameCount", 0);
        SoloRace();
        Until(() => Active("finishPanel"));
        Assert.Equal(2, SeasonManager.CurrentStage);
        // _activeBars is private; with stage 2 reached it is expected to hold two bar parts, the
        // second still filling.
        var bars = (List<RectTransform>)Field(Find<ProgressBarScript>("finishSeasonBar"), "_activeBars");
        Assert.Equal(2, bars.Count);
        Assert.True(bars[1].GetComponent<Image>().fillAmount < 1 && !Active("nextMatchButton"));
        // Within 2 s the second bar fills to 1 and only then does the next-match button appear.
        Until(() => Active("nextMatchButton"), 2);
        Assert.Equal(1f, bars[1].GetComponent<Image>().fillAmount);
        Assert.Contains("tapToStartText: Tap to start", Run("click nextMatchButton", "wait 1", "show"));
        Run("tap");
        Until(() => Active("seasonCompletedButton"));
        Run("click seasonCompletedButton");
        // Winning the last stage makes season 2 stage 0 and records map 0 as completed in the form
        // "0_". Job27 shows two maps as "0_1_".
        Assert.Equal((2, 0, "0_"), (SeasonManager.CurrentSeason, SeasonManager.CurrentStage, Values.CompletedMapIDs));
        Assert.True(Active("newMapPopup") && Active("mainPanel"));
    }

    [Fact]
    public void Job14_AiLevel()
    {
        PlayerPrefs.SetInt("CurrentAILevel", 97);
        // The saved AI level shows in the settings panel, which Solo opens.
        Assert.Contains("aiLevelText: AI Level: 97\n", Start(Solo.Append("show").ToArray()));
        Run("click playButton", "wait 1", "tap");
        Until(() => Active("finishPanel"));
        // A win from 97 ends at 100, the top the settings text then shows after the panel is
        // reopened.
        Assert.Equal(100, AILevels.Instance().CurrentAILevel);

        string settings = Run("click returnToMainMenuButton", "call settingsPanel SetActive false", "call settingsPanel SetActive true", "show");
        Assert.Contains("aiLevelText: AI Level: 100\n", settings);
        // With one-player mode off the race has five runners, each AI at hardness 100. The player
        // is expected to lose, dropping the level by 5 to 95.
        Run("call settingsPanel OnePlayerToggle false", "click playButton", "wait 3");
        Assert.All(Runners.Skip(1), r => Assert.Equal(100f, r.GetComponent<AIPlayerNew>().GetHardnessLevel()));
        Run("tap");
        Until(() => Active("finishPanel"));
        Assert.NotSame(Player, Out[0]);
        Assert.Equal(95, AILevels.Instance().CurrentAILevel);
    }

    [Fact]
    public void Job15_Coins()
    {
        Start("wait 4", "click playButton", "wait 3");
        var coins = UnityEngine.Object.FindObjectsOfType<Coin>();
        // The three coins sit at x 5, 8 and 11, compared after rounding to two decimals so float
        // drift does not matter.
        Assert.Equal(new[] { 5f, 8f, 11f }, coins.Select(c => (float)Math.Round(c.transform.position.x, 2)).OrderBy(x => x));
        Assert.All(coins, c => Assert.Equal(CoinType.Normal, c.type));
        float angle = coins[0].goldTransform.localEulerAngles.y;
        Run("wait 0.25");
        // 30° in 0.25 s is a spin of 120° per second; precision 0 compares after rounding to whole
        // degrees.
        Assert.Equal(30f, coins[0].goldTransform.localEulerAngles.y - angle, 0);

        // Two seconds of running collect all three coins for the player alone. The count of 3 is
        // expected in prefs, in the level counter, on the player and on the race gold text, and
        // the first coin particle plays.
        string shown = Run("tap", "wait 2", "show");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Coin>());
        Assert.Equal(3, PlayerPrefs.GetInt("GoldCount"));
        Assert.Equal(3, CoinManager.instance.collectedCoinCountInOneLevel);
        Assert.Equal(3, Player.GetPlayerCoinCount());
        Assert.All(Runners.Skip(1), r => Assert.Equal(0, r.GetPlayerCoinCount()));
        Assert.True(Find<ParticleSystem>("coinParticle0").isPlaying);
        Assert.Contains("raceGoldText: 3\n", shown);
    }

    [Fact]
    public void Job16_BonusLevel()
    {
        // A saved GameCount of 3 makes the next play a bonus level: the menu shows the bonus title
        // in place of the season progress bar.
        PlayerPrefs.SetInt("GameCount", 3);
        Start("wait 4");
        var menu = Find<MainMenuUi>("mainMenu");
        Assert.True(menu.bonusLevelTitle.activeSelf);
        Assert.False(menu.progressBarScript.gameObject.activeSelf);

        Run("click playButton", "wait 0.5");
        Assert.True(Active("bonusLoading"));
        // At 0.5 s the bonus loading bar is part way, between 150 and 250 wide. At 0.7 s the first
        // bonus letter is full and letter 4 still hidden.
        Assert.InRange(Find<RectTransform>("bonusLoadingBar").sizeDelta.x, 150, 250);
        Run("wait 0.2");
        Assert.Equal((1f, 0f), (Find<Transform>("bonusLetter0").localScale.x, Find<Transform>("bonusLetter4").localScale.x));
        // At 2.1 s the bonus race is ready: two laps, one runner and the tap-to-start prompt.
        Assert.Contains("lapText: 1/2\n", Run("wait 1.4", "show"));
        Assert.Single(Runners);
        Assert.True(Active("tapToStart"));

        Run("tap");
        Until(() => Active("bonusFinish"));
        int gold = CoinManager.instance.collectedCoinCountInOneLevel;
        // A bonus run gathers more than 5 coins. Prefs started empty, so the saved gold equals
        // this run's count.
        Assert.True(gold > 5);
        Assert.Equal(gold, PlayerPrefs.GetInt("GoldCount"));
        Assert.Contains($"bonusGoldCount: {gold}\n", Run("show"));
        string again = Run("click raceAgainButton");
        // The analytics line for the click must come right before the ad line; the completed event
        // follows, and the race waits for a tap again.
        Assert.Contains("Analytics: BonusRewardedButtonClicked\nAd: rewarded shown\n", again);
        Assert.Contains("Analytics: BonusRewardedButtonCompleted", again);
        Assert.True(Active("tapToStart"));
        Run("tap");
        Until(() => Active("bonusFinish"));
        Run("click bonusExitButton");
        Assert.True(Active("mainPanel"));
        // After the exit the bonus title is gone, so the bonus was used up.
        Assert.False(menu.bonusLevelTitle.activeSelf);

        // A Turkish intro leaves the English title where it was, so a later English one brings it up.
        Environment.SetEnvironmentVariable("LANG", "tr_TR.UTF-8");
        PlayerPrefs.SetInt("GameCount", 3);
        Start("wait 4");
        var levelText = Find<Transform>("levelText");
        // levelText's position is recorded in the menu, before any intro moves it.
        var home = levelText.position;
        Run("click playButton", "wait 2.5", "tap");
        Until(() => Active("bonusFinish"));
        Run("click bonusExitButton");
        // The language is switched on the live scene, without a restart, and GameCount is set to 3
        // again so the next play is another bonus intro.
        MultiLanguageControl.Instance.ChangeLanguage(Languages.EN);
        PlayerPrefs.SetInt("GameCount", 3);
        Run("click playButton", "wait 1.9");
        Assert.Equal(home, levelText.position);
    }

    [Fact]
    public void Job17_WorldRecords()
    {
        // Setting this flag skips the old-player conversion that Job27 runs, so the completed maps
        // stay exactly "0_".
        PlayerPrefs.SetInt("OldUserCompletedMapIDsOperationFinished", 1);
        PlayerPrefs.SetString("CompletedMapIDs", "0_");
        PlayerPrefs.SetInt("CurrentSeason", 2);
        PlayerPrefs.SetInt("CurrentStage", 2);
        PlayerPrefs.SetString("MyRecords", "{\"mapData\":[{\"mapID\":0,\"time\":20}]}");
        Assert.Contains("Analytics: WorldRecordButtonClicked", Start(Solo.Append("click recordButton").ToArray()));
        Assert.True(Active("scrollPanel"));
        // Row titles are the map id plus one. The completed map 0 shows its 20 s personal best,
        // while map 1 is listed with dashes and no time or percentage.
        Assert.Equal(new[] { "Map 1 14.50 20.00 %41.18", "Map 2 15.00 - -" }, RecordRows().Select(Row));

        // Stage 2 is the last, so this solo win completes season 2 and adds map 2 (title "Map 3",
        // world record 15.50) as a third row.
        Run("click recordBackButton", "click playButton", "wait 1", "tap");
        Until(() => Active("seasonCompletedButton"));
        Run("click seasonCompletedButton", "click newMapOkButton", "click recordButton");
        var rows = RecordRows();
        Assert.Equal(3, rows.Length);
        Assert.Equal((2, "Map 3 15.50 - -"), (rows[2].mapID, Row(rows[2])));
    }

    [Fact]
    public void Job18_RecordRun()
    {
        // The best of a previous session lies between a slowed run (~19 s) and a plain one (~15.5 s).
        PlayerPrefs.SetString("MyRecords", "{\"mapData\":[{\"mapID\":0,\"time\":17.5}]}");
        // The break button starts a record run on map 0 with the player alone.
        Assert.Contains("Analytics: PlayMapForWorldRecord", Start("wait 4", "click recordButton", "click breakButton"));
        Assert.Single(Runners);
        // A multiplier of 0.8 slows the first run so that it ends above the saved 17.5 s; no new
        // best is shown.
        Player.ApplyAreaForce(0.8f, 1, false);
        // After 2 s the timer reads 02.0, so it counts from the tap.
        Assert.Contains("timeText: 02.0", Run("tap", "wait 2", "show"));
        Until(() => Active("recordEnd"));
        string end = Run("show"), time = MapRecordManager.Instance.GetLastTimeOfMap().ToString("00.00");
        Assert.Contains($"finishTime: {time}\nendWorldRecordTitle: World record\nendWorldRecord: 14.50\n", end);
        Assert.Contains("endPersonalRecord: 17.50\n", end);
        Assert.Contains("endPercentile: %", end);
        Assert.False(Active("newBest"));

        // Play again shows an interstitial ad. The unslowed second run beats 17.5 s, becomes the
        // shown and stored personal best, and leaving shows another interstitial.
        Assert.Contains("Ad: interstitial shown", Run("click playAgainButton"));
        Run("tap");
        Until(() => Active("recordEnd"));
        end = Run("show");
        time = MapRecordManager.Instance.GetLastTimeOfMap().ToString("00.00");
        Assert.Contains($"finishTime: {time}\n", end);
        Assert.Contains($"endPersonalRecord: {time}\n", end);
        Assert.Contains("newBestText: New personal best!", end);
        Assert.Equal(time, MapRecordManager.Instance.MyRecords.GetTimeOfMap(0).ToString("00.00"));
        Assert.Contains("Ad: interstitial shown", Run("click endBackButton"));
        Assert.True(Active("mainPanel"));
    }

    [Fact]
    public void Job19_MapDetails()
    {
        PlayerPrefs.SetString("MyRecords", "{\"mapData\":[{\"mapID\":1,\"time\":20}]}");
        // SetSearchPanel 1 opens the details of map 1 in place of the list, with its 15.00 world
        // record and the saved 20 s best.
        string details = Start("wait 4", "click recordButton", "call worldRecordPanel SetSearchPanel 1", "show");
        Assert.True(Active("mapDetails"));
        Assert.False(Active("scrollPanel"));
        Assert.Contains("searchWorldRecord: 15.00\nselectedMapPersonalRecordTitle: Personal best\nsearchPersonalRecord: 20.00\n", details);
        Assert.Contains("searchPercentile: %37.79\n", details);
        Assert.Equal("map1", Find<Image>("searchMapImage").sprite.name);

        Run("click searchBackButton");
        Assert.True(Active("scrollPanel"));
        Assert.False(Active("mapDetails"));

        // Opening map 2 and breaking its record must print its id and start record mode on map
        // index 2 with the time panel and one runner.
        Assert.Contains("map id: 2", Run("call worldRecordPanel SetSearchPanel 2", "click breakRecordButton"));
        Assert.True(GameManager.Instance.IsInRecordMode() && Active("timePanel"));
        Assert.Equal(2, GameManager.Instance.currentMapIndex);
        Assert.Single(Runners);
    }

    [Fact]
    public void Job20_SettingsPanel()
    {
        // ChangeOldTheme changes FirebaseController.NewTheme, which is static and outlives scene
        // restarts, so finally sets it back for later tests.
        try
        {
            string shown = Start("wait 4", "call settingsPanel SetActive true", "call settingsPanel ChangeCameraDistance -20",
                "call settingsPanel ChangeShadowStatus true", "call settingsPanel GoToNextMarketingMap",
                "call settingsPanel ChangeBG", "call settingsPanel ChangeBG", "call settingsPanel ChangeOldTheme true",
                "call settingsPanel ChangeTheme", "show");
            // The cleared prefs give AI level 10. One Next moves the marketing map from Map 1 to
            // Map 2, and two ChangeBG calls leave the single-colour background.
            Assert.Contains("distanceText: Camera distance: -20\naiLevelText: AI Level: 10\nmarketingMapText: Map 2\n", shown);
            Assert.Contains("background bgPlaneOneColor\nground ground1\n", shown);
            // Next wraps to the first map; previous stops there.
            Assert.Contains("marketingMapText: Map 1\n", Run("call settingsPanel GoToNextMarketingMap", "show"));
            // Previous at Map 1 stays there and Next goes to Map 2, so the custom marketing race
            // below loads MarketingMap2.
            Run("call settingsPanel GoToPrevMarketingMap", "call settingsPanel GoToNextMarketingMap");
            // The camera distance becomes the camera's z of -20, and the shadow toggle gives soft
            // shadows.
            Assert.Equal(-20f, Find<Camera>("Main Camera").transform.position.z);
            Assert.Equal(LightShadows.Soft, Find<Light>("Directional Light").shadows);
            var themes = ThemeManager.instance;
            Assert.Equal((false, true, false), (themes.bgPlaneTileTexture.activeSelf, themes.bgPlaneOneColor.activeSelf, themes.bgPlaneGradinet.activeSelf));
            Assert.Equal("side1", themes.sideMaterial.mainTexture.name);

            Run("call settingsPanel ChangeGameMode true");
            Assert.Equal(GameManager.GameMode.battleRoyale, GameManager.Instance.defaultGameMode);
            // Game mode goes back to fixed lap before the race. Props, custom map and indicator
            // are on, so the lone runner leads and wears the crown.
            Run("call settingsPanel ChangeGameMode false", "call settingsPanel OnePlayerToggle true", "call settingsPanel ChangeUsePropsStatus true",
                "call settingsPanel ChangeCustomMarketingMapStatus true", "call settingsPanel ChangeIndicatorStatus true",
                "click playButton", "wait 1", "tap", "wait 0.5");
            Assert.Equal(GameManager.GameMode.fixedLap, GameManager.Instance.gameMode);
            Assert.Equal("MarketingMap2(Clone)", UnityEngine.Object.FindObjectsOfType<Level>().Single().name);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Level>().Single().props.activeSelf);
            Assert.Single(Runners);
            Assert.True(Wears(Player, "crown"));
        }
        finally
        {
            FirebaseController.NewTheme = true;
        }
    }

    [Fact]
    public void Job21_Themes()
    {
        string shown = Start("wait 4", "show");
        var themes = ThemeManager.instance;
        string Ground(int theme) => "ground #" + ColorUtility.ToHtmlStringRGB(themes.newThemes[theme].groundColor) + "\n";
        bool[] Planes() => new[] { themes.bgPlaneTileTexture.activeSelf, themes.bgPlaneOneColor.activeSelf, themes.bgPlaneGradinet.activeSelf };
        // The menu shows theme 0 with the tiled background; the race is expected to switch the
        // ground to theme 1's colour, printed as "#RRGGBB".
        Assert.Contains("background bgPlaneTileTexture\n" + Ground(0), shown);
        Assert.Contains(Ground(1), Run("click playButton", "wait 3", "show"));

        // Type 2 shows only the gradient plane and type 1 only the single-colour plane. Type 7
        // sets randomBG and still leaves exactly one plane on.
        Run("call ThemeManager ChangeBackgroundType 2");
        Assert.Equal(new[] { false, false, true }, Planes());
        Run("call ThemeManager ChangeBackgroundType 1");
        Assert.Equal(new[] { false, true, false }, Planes());
        Run("call ThemeManager ChangeBackgroundType 7");
        Assert.True(themes.randomBG);
        Assert.Single(Planes(), on => on);
        // With the custom background setting on, asking for type 2 leaves the single-colour plane
        // shown.
        Run("call ThemeManager ChangeBackgroundType 1", "call settingsPanel SetActive true",
            "call settingsPanel ChangeCustomBGStatus true", "call ThemeManager ChangeBackgroundType 2");
        Assert.Equal(new[] { false, true, false }, Planes());

        // A fresh start with the custom theme setting on keeps theme 0's ground colour for the
        // race.
        Start("wait 4", "call settingsPanel SetActive true", "call settingsPanel ChangeCustomThemeStatus true", "click playButton", "wait 3");
        Assert.Equal(ThemeManager.instance.newThemes[0].groundColor, ThemeManager.instance.newGroundMaterial.color);
    }

    [Fact]
    public void Job22_SceneReload()
    {
        Start("wait 4", "type nicknameInputField Ada", "click playButton", "wait 3");
        var old = GameManager.Instance;
        // Key L reloads the scene. The old GameManager compares equal to null once it is
        // destroyed, and loading starts over with no level left.
        string reloaded = Run("key L", "wait 0.5", "show");
        Assert.True(old == null);
        Assert.Contains("loadingText: Loading.\n", reloaded);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Level>());

        // Three more seconds reach the menu with a single GameManager and the nickname read back
        // from prefs.
        Assert.Contains("goldText: 0\n", Run("wait 3", "show"));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameManager>());
        Assert.True(Active("mainPanel"));
        Assert.Equal("Ada", Find<TMP_InputField>("nicknameInputField").text);
    }

    [Fact]
    public void Job23_Swing()
    {
        Start("wait 4", "click playButton", "wait 3");
        var swing = UnityEngine.Object.FindObjectsOfType<SwingRotate>().Single();
        var first = swing.CalculateStopTime();
        // The command prints the same stop angle and times as a direct call, with times formatted
        // to at most two decimals.
        Assert.Equal(string.Format(CultureInfo.InvariantCulture, "stopAngle {0} stopTime {1:0.##} fullTurnTime {2:0.##}\n",
            first.stopAngle, first.stopTime, first.fullTurnTime), Run("call swing CalculateStopTime"));
        Assert.Contains(string.Format(CultureInfo.InvariantCulture, "swing swing angle {0:0.0}\n", Z(swing.transform)), Run("show"));
        var angles = new List<float>();
        // About 4 s of frames sampled, with the tilt read as a signed angle.
        for (int i = 0; i < 240; i++, Run("wait 0.0167"))
            angles.Add(Z(swing.transform));
        // The swing reaches about ±60°; the limits allow 3.5° beyond and 1° short of that for
        // frame steps.
        Assert.InRange(angles.Max(), 59f, 63.5f);
        Assert.InRange(angles.Min(), -63.5f, -59f);
        // moves holds the direction of each frame-to-frame change, with pauses dropped. turns
        // counts direction changes, 2 to 4 in these 4 s, for a full turn of about 2.6 to 2.75 s.
        var moves = angles.Skip(1).Zip(angles, (next, prev) => Math.Sign(next - prev)).Where(sign => sign != 0).ToList();
        int turns = moves.Skip(1).Zip(moves, (next, prev) => next != prev).Count(turned => turned);
        Assert.InRange(turns, 2, 4);

        var stop = swing.CalculateStopTime();
        Assert.Contains(stop.stopAngle, new[] { 60f, -60f });
        Assert.InRange(stop.fullTurnTime, 2.6f, 2.75f);
        // Waiting stopTime must bring the swing within 3° of the predicted stop angle.
        Run("wait " + stop.stopTime.ToString(CultureInfo.InvariantCulture));
        Assert.InRange(Z(swing.transform), stop.stopAngle - 3, stop.stopAngle + 3);

        var simulation = Find<Controller>("simulationRunner");
        var home = simulation.transform.position;
        // The jump path is worked out with the simulation runner, which must end back at its home
        // position. The path starts near the swing part, rises above its start and ends at or
        // below the ground.
        swing.CalculateJumpPath();
        var path = (List<Vector3>)Field(swing, "jumpPath");
        Assert.True(path.Count > 10);
        Assert.True(Vector3.Distance(path[0], swing.SwingPart.transform.position) < 1.5f);
        Assert.True(path.Last().y <= 0 && path.Max(p => p.y) > path[0].y);
        Assert.Equal(home, simulation.transform.position);
    }

    [Fact]
    public void Job24_AirBoots()
    {
        SoloRace();
        Until(() => Player.GetLastPlatform() is AirBootsPlatform, 6);
        Assert.Equal(0f, Player.transform.position.y);
        var boots = (AirBootsPlatform)Player.GetLastPlatform();
        var pushes = new List<float>();
        while (Player.GetLastPlatform() is AirBootsPlatform)
        {
            // currentForce is private and is sampled once per frame while the player stands on the
            // air-boots platform.
            pushes.Add((float)Field(Player.GetComponent<AirBootsEffector>(), "currentForce"));
            Run("wait 0.0167");
        }
        // The push starts at the platform's force and grows by its acceleration each step, capped.
        var steps = pushes.Where(f => f > 0).Distinct().ToList();
        Assert.True(steps.Count > 5);
        // 0.02 is the fixed step. The first positive push is already one step of acceleration
        // above the platform's air force.
        Assert.Equal(boots.GetAirForce() + boots.GetForceAcceleration() * 0.02f, steps[0], 3);
        // Distinct keeps a single copy of the capped value, so consecutive distinct values pair up
        // and each is the previous plus one step of acceleration, held at the maximum. The
        // comparison uses 3 decimals.
        Assert.All(steps.Skip(1).Zip(steps, (next, prev) => (next, prev)),
            s => Assert.Equal(Math.Min(s.prev + boots.GetForceAcceleration() * 0.02f, boots.GetMaxAirForce()), s.next, 3));
        Assert.True(Player.transform.position.y > 0.5f);
    }

    [Fact]
    public void Job25_AdTracking()
    {
        Start();
        // Both tracker calls print an event line through the Adjust stub's Debug.Log, the
        // interstitial first.
        Assert.Equal("Adjust event: ADJUST_EVENT_TOKEN_INTERSTITIAL_CLICKED\nAdjust event: ADJUST_EVENT_TOKEN_REWARDED_CLICKED\n",
            Run("call Tracker TrackInterstitialsClicked", "call Tracker TrackRewardedVideoClicked"));
    }

    [Fact]
    public void Job26_RunnerHooks()
    {
        SoloRace("wait 1");
        var body = Player.GetRigidbody();
        // Two calls with a multiplier of 1.5 and jump factor 2 give a jump power of 24, not 48, so
        // they do not compound. One second later the speed is about 14 to 15.
        Run("call Player ApplyAreaForce 1.5 2 false", "call Player ApplyAreaForce 1.5 2 false", "wait 1");
        Assert.InRange(body.velocity.x, 14f, 15.01f);
        Assert.Equal(24f, Player.GetJumpPower());
        Player.ResetAreaForce();
        Assert.Equal((1f, 12f), (Player.GetSpeedMultiplier(), Player.GetJumpPower()));

        // A two-part vector cannot be passed as the call's argument, so the host prints an error;
        // the three-part form below works.
        Assert.Equal("cannot pass 0,15 to TrampolineJump\n", Run("call Player TrampolineJump 0,15"));
        Run("call Player TrampolineJump 0,15,0", "call Player DisableMoveForce");
        // Right after the trampoline jump the upward speed is 13 to 15. After 0.3 s the player is
        // above 2 with move force still off, and 0.05 s after landing it is back on.
        Assert.InRange(body.velocity.y, 13f, 15f);
        Assert.Equal("Jump Start", Player.GetCurrentAnim().CurrentState);
        Run("wait 0.3");
        Assert.True(Player.transform.position.y > 2 && Player.moveForceDisabled);
        Until(() => Player.GetState() == PlayerState.OnGround, 3);
        Run("wait 0.05");
        Assert.False(Player.moveForceDisabled);

        var dieFx = Player.GetComponentsInChildren<ParticleSystem>(true).Single(p => p.name == "dieFx");
        // Die hides the animation object and plays dieFx. The effect's object is still active at
        // 1.9 s and inactive by 2.1 s.
        Player.Die();
        Assert.True(dieFx.gameObject.activeSelf && dieFx.isPlaying);
        Assert.False(Player.GetCurrentAnim().gameObject.activeSelf);
        Run("wait 1.9");
        Assert.True(dieFx.gameObject.activeSelf);
        Run("wait 0.2");
        Assert.False(dieFx.gameObject.activeSelf);
    }

    [Fact]
    public void Job27_OldPlayers()
    {
        PlayerPrefs.SetInt("CurrentSeason", 3);
        Start("wait 4", "click recordButton");
        // Without the conversion flag a season-3 player gets maps 0 and 1, the ones before the
        // current season, as completed; the list also shows the next map 2.
        Assert.Equal(new[] { 0, 1 }, Values.GetCompletedMapIDs());
        Assert.Equal(new[] { 0, 1, 2 }, RecordRows().Select(r => r.mapID));

        PlayerPrefs.SetInt("CurrentSeason", 4);
        // The second start, at season 4, keeps "0_1_", so the conversion from the first start runs
        // only once.
        Start("wait 4");
        Assert.Equal("0_1_", Values.CompletedMapIDs);
    }

    [Fact]
    public void Job28_NoAdsStoredEncrypted()
    {
        foreach (string foreign in new[] { "True", "{no ads}" })
        {
            // A plain "True" and a string that is not in the encrypted form both leave NoAds off,
            // and the popup still opens.
            PlayerPrefs.SetString("NoAds", foreign);
            Start("wait 4", "click noAdsButton");
            Assert.False(Values.NoAds);
            Assert.True(Active("noAdsPopup"));
        }

        Values.NoAds = false;
        // Saving NoAds stores encrypted text, which is not the literal "False" but decrypts to it.
        Assert.NotEqual("False", PlayerPrefs.GetString("NoAds"));
        Assert.Equal("False", EncryptManager.Decrypt(PlayerPrefs.GetString("NoAds")));
    }
}
