/*
 * StartSearching either begins a bonus run or fills the search slots one by one with names, then
 * calls CreateLevel. StartGameToWorldRecord and RestartBonusLevel call CreateLevel directly with
 * one runner. CreateLevel resets the per-run state (currentLevel, activePlayers, finishedPlayers,
 * laps), places and names the runners, sets gold and theme, then waits for a tap. Controller's
 * static lap event feeds OnLapFinished. In a fixed-lap race it finishes runners at lapCount; in
 * battle royale it eliminates the last-ranked runner each time the leader starts a new lap. When
 * the player's own race ends, PlayerRaceOver picks the record, bonus or finish panel, and
 * SetUserActionOnFinish routes the choice made on that panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameUI;
using UnityEngine;

/// <summary>
/// Runs the game flow: search, level, race, finish and the choice after it, and the bonus and
/// record runs.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// In fixedLap, runners finish on reaching lapCount; battleRoyale only applies to normal races,
    /// not bonus or record runs.
    /// </summary>
    public enum GameMode
    {
        fixedLap,
        battleRoyale
    }

    /// <summary>
    /// Assigned in Awake with no check, so a later GameManager replaces it.
    /// </summary>
    public static GameManager Instance;

    public static event Action StartSearchingEvent;
    public static event Action<Level> LevelCreatedEvent;
    public static event Action<Level> GameStartedEvent;
    /// <summary>
    /// Raised only at the end of a normal race, with the mode and the player's rank; record and
    /// bonus runs return before it.
    /// </summary>
    public static event Action<GameMode, int> GameFinishedEvent;
    public static event Action LoadingFinishedEvent;
    /// <summary>
    /// Raised by the GoldCount setter with the new value, after it is stored.
    /// </summary>
    public static event Action<int> GoldCountChanged;

    [Header("Levels")]
    public List<Level> levels = new List<Level>();
    /// <summary>
    /// CombineMarketingLevelsAndNormalLevels appends these to the end of levels; CreateLevel finds
    /// marketing map n at levels.Count - marketingLevels.Count + n, which reaches them only after
    /// that call.
    /// </summary>
    public List<Level> marketingLevels = new List<Level>();
    /// <summary>
    /// One-based map ids in season order.
    /// </summary>
    public List<int> mapList = new List<int>();

    [Header("Race")]
    public List<Controller> players = new List<Controller>();
    /// <summary>
    /// FillSearchSlots draws activePlayerCount - 1 of these without repeats, so at least that many
    /// names are needed.
    /// </summary>
    public List<string> aiNames = new List<string>();
    /// <summary>
    /// CreateLevel overwrites this for each run; the inspector value is kept in fixedLapCount.
    /// </summary>
    public int lapCount = 3;
    /// <summary>
    /// Runner count for a normal race, the player included; players and the search slots need at
    /// least this many entries.
    /// </summary>
    public int activePlayerCount = 5;
    public GameMode gameMode;
    public GameMode defaultGameMode;
    /// <summary>
    /// With 4, the runs started when GameCount is 3, 7, 11 and so on are bonus runs; zero would
    /// throw on the modulo.
    /// </summary>
    public int bonusFrequency = 4;

    public WorldRecordData worldRecord;
    public Light lightSource;

    [SerializeField] private bool developmentMode;

    /// <summary>
    /// Set true on season completion and never reset in this class.
    /// </summary>
    public bool showMapPopup;
    /// <summary>
    /// Index into levels of the level last built; GetCurrentLevelID reports it one-based.
    /// </summary>
    public int currentMapIndex;

    private Level currentLevel;
    /// <summary>
    /// Holds the inspector lap count, because lapCount itself is rewritten for bonus and battle
    /// royale runs.
    /// </summary>
    private int fixedLapCount;
    /// <summary>
    /// Whenever one of isBonusMode and isRecordMode is set true, the other is set false.
    /// waitingForTap is true from the end of CreateLevel until StartGame.
    /// </summary>
    private bool isBonusMode, isRecordMode, waitingForTap;
    /// <summary>
    /// leaderLapCount is the highest lap reached so far in battle royale; CreateLevel resets it to
    /// 0.
    /// </summary>
    private int recordMapIndex, leaderLapCount;
    /// <summary>
    /// Runner names by slot, with the player at index 0.
    /// </summary>
    private List<string> raceNames = new List<string>();
    /// <summary>
    /// CreateLevel replaces this with a new list, so a list taken from GetActivePlayers goes stale
    /// after the next level is built.
    /// </summary>
    private List<Controller> activePlayers = new List<Controller>();
    /// <summary>
    /// Readonly and only cleared, so the list GetFinishedPlayers hands out stays the one in use
    /// across levels.
    /// </summary>
    private readonly List<Controller> finishedPlayers = new List<Controller>();

    void Awake()
    {
        Instance = this;
        // Captured before any CreateLevel changes lapCount.
        fixedLapCount = lapCount;
    }

    void Start()
    {
        // The event is static, so OnDestroy removes this handler again.
        Controller.LapFinishedEvent += OnLapFinished;

        // Players from before completed maps were kept get the maps of the seasons they passed.
        if (!Values.OldUserCompletedMapIDsOperationFinished)
        {
            // Example: in season 3 with mapList [4, 2, 7], seasons 1 and 2 add map ids 3 and 1.
            // The modulo wraps once the seasons outrun the list.
            for (int season = 1; season < SeasonManager.CurrentSeason; season++)
            {
                AddCompletedMap(mapList[(season - 1) % mapList.Count] - 1);
            }

            // Set after the loop so this catch-up runs only once per install.
            Values.OldUserCompletedMapIDsOperationFinished = true;
        }
    }

    void OnDestroy()
    {
        Controller.LapFinishedEvent -= OnLapFinished;
    }

    void Update()
    {
        // MapRecordManager's per-frame work runs from here.
        MapRecordManager.Instance.MyUpdate();
    }

    /// <summary>
    /// The start tap is read after every Update, so the same tap does not also jump the player.
    /// </summary>
    void LateUpdate()
    {
        // A tap whose y, measured from the screen bottom, is under BannerHeight does not start the
        // race.
        if (waitingForTap && Input.GetMouseButtonDown(0) && Input.mousePosition.y >= Values.BannerHeight)
        {
            StartGame();
        }
    }

    public bool DEVELOPMENT_MODE()
    {
        return developmentMode;
    }

    public void LoadingFinished()
    {
        LoadingFinishedEvent?.Invoke();
        UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu);
    }

    public int GoldCount
    {
        // Read straight from PlayerPrefs, 0 when never set.
        get => PlayerPrefs.GetInt("GoldCount", 0);
        set
        {
            PlayerPrefs.SetInt("GoldCount", value);
            GoldCountChanged?.Invoke(value);
        }
    }

    public string GetPlayerName()
    {
        return PlayerPrefs.GetString("PlayerName", "Player");
    }

    public void SavePlayerName(string playerName)
    {
        PlayerPrefs.SetString("PlayerName", playerName);
    }

    /// <summary>
    /// Finds inactive objects too.
    /// </summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : UnityEngine.Object
    {
        return Resources.FindObjectsOfTypeAll<T>();
    }

    public void CombineMarketingLevelsAndNormalLevels()
    {
        // Each call appends again; CreateLevel's marketing index counts back from the end of
        // levels, so it lands in the last appended copy.
        levels.AddRange(marketingLevels);
    }

    /// <summary>
    /// Zero-based id of the current season's map.
    /// </summary>
    public int GetCurrentMapID()
    {
        // Example: season 5 with mapList [3, 1, 2] gives index 4 % 3 = 1, mapList[1] = 1, so map
        // id 0.
        return mapList[(SeasonManager.CurrentSeason - 1) % mapList.Count] - 1;
    }

    public int GetCurrentLevelID()
    {
        return currentMapIndex + 1;
    }

    public bool IsInBonusMode()
    {
        return isBonusMode;
    }

    public bool IsInRecordMode()
    {
        return isRecordMode;
    }

    public GameMode GetCurrentGameMode()
    {
        return gameMode;
    }

    public bool ShouldGoBonusMode()
    {
        // Tests the game about to be played: GameCount 3 with frequency 4 gives 4 % 4 == 0.
        return (Values.GameCount + 1) % bonusFrequency == 0;
    }

    public List<Controller> GetActivePlayers()
    {
        return activePlayers;
    }

    public int GetActivePlayerCount()
    {
        return activePlayers.Count;
    }

    public int GetLivePlayerCount()
    {
        // Counts active runners not yet in finishedPlayers: still racing, not finished and not
        // out.
        return activePlayers.Count(p => !finishedPlayers.Contains(p));
    }

    /// <summary>
    /// In finishing order; in battle royale, the order the runners went out, the winner last.
    /// </summary>
    public List<Controller> GetFinishedPlayers()
    {
        return finishedPlayers;
    }

    public void StartSearching()
    {
        // Every search leaves record mode, whatever the previous run was.
        isRecordMode = false;

        // A bonus run skips the name search and keeps the previous gameMode; the loading panel
        // gets a callback that builds a one-runner level.
        if (ShouldGoBonusMode())
        {
            isBonusMode = true;
            UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.BonusLoading);
            UiManagerNew.Instance.bonusLoadingUi.StartLoading(() => CreateLevel(1));
            return;
        }

        isBonusMode = false;
        gameMode = defaultGameMode;

        StartSearchingEvent?.Invoke();
        UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.Searching);
        // CreateLevel runs at the end of this coroutine, after every slot is filled.
        StartCoroutine(FillSearchSlots(activePlayerCount));
    }

    /// <summary>
    /// The player's slot fills first, then an AI name a moment apart in each other slot.
    /// </summary>
    private IEnumerator FillSearchSlots(int playerCount)
    {
        var slots = UiManagerNew.Instance.searchingPlayers;
        foreach (var slot in slots)
        {
            slot.ResetPlayer();
        }

        // A copy, so drawn names can be removed without changing aiNames.
        var names = new List<string>(aiNames);
        raceNames = new List<string> { GetPlayerName() };

        for (int i = 0; i < playerCount; i++)
        {
            // Slot 0 keeps the player's name; every other slot draws a name.
            if (i > 0)
            {
                // The drawn name is removed from the copy, so no AI name appears twice in one
                // race.
                int index = UnityEngine.Random.Range(0, names.Count);
                raceNames.Add(names[index]);
                names.RemoveAt(index);
            }

            slots[i].SetPlayer(raceNames[i]);
            // Half a second per slot, so a 5-runner search takes 2.5 seconds before the level is
            // built.
            yield return new WaitForSeconds(0.5f);
        }

        CreateLevel(playerCount);
    }

    private void CreateLevel(int playerCount)
    {
        // The old level goes out of the scene at once, so its coin paths are not found below.
        if (currentLevel != null)
        {
            currentLevel.gameObject.SetActive(false);
            Destroy(currentLevel.gameObject);
        }

        // With marketing maps on, for example 12 levels after combining, 2 of them marketing and
        // marketingMapID 1, the index is 12 - 2 + 1 = 11.
        if (isRecordMode)
            currentMapIndex = recordMapIndex;
        else if (SettingsManager.instance != null && SettingsManager.instance.useMarketingMaps)
            currentMapIndex = levels.Count - marketingLevels.Count + SettingsManager.instance.marketingMapID;
        else
            currentMapIndex = GetCurrentMapID();

        // The level asset is copied, and that copy is what the next CreateLevel destroys.
        currentLevel = Instantiate(levels[currentMapIndex]);

        // For battle royale, playerCount - 1 is the number of eliminations that leave one runner:
        // 5 runners give 4.
        if (isBonusMode)
            lapCount = FirebaseController.LapCountOnBonus;
        else if (gameMode == GameMode.battleRoyale && !isRecordMode)
            lapCount = playerCount - 1;
        else
            lapCount = fixedLapCount;

        // Bonus and record runs are solo and skip the search that names the runners.
        if (isBonusMode || isRecordMode)
            raceNames = new List<string> { GetPlayerName() };

        // Per-run state is reset before the runners are placed and activated.
        finishedPlayers.Clear();
        leaderLapCount = 0;
        // GetRange makes a new list of the first playerCount runners; a count above players.Count
        // throws.
        activePlayers = players.GetRange(0, playerCount);

        for (int i = 0; i < players.Count; i++)
        {
            var player = players[i];
            if (i >= playerCount)
            {
                player.DeActivePlayer();
                continue;
            }

            // Every active runner starts at the same point.
            player.transform.position = currentLevel.GetStartPosition();
            player.SetActivePlayer();
            // raceNames has an entry for each active slot: FillSearchSlots made playerCount names,
            // and solo runs reset it to one.
            player.SetPlayer(raceNames[i]);
            if (player.isAIPlayer)
                player.SetAIHardness(AILevels.Instance().CurrentAILevel);
        }

        // Raised before the gold type and coins are set.
        LevelCreatedEvent?.Invoke(currentLevel);

        // Bonus runs get bonus gold. Record runs, and races with in-game gold turned off, get
        // none.
        if (isBonusMode)
            currentLevel.SetGoldType(LevelGoldType.Bonus);
        else if (isRecordMode || !FirebaseController.InGameGold)
            currentLevel.SetGoldType(LevelGoldType.None);
        else
            currentLevel.SetGoldType(LevelGoldType.Normal);

        // Runs after the gold type is set and after the old level has left the scene.
        CoinManager.instance.CreateLevelCoins();

        // The theme changes only when there is no SettingsManager or it has no custom theme set.
        if (SettingsManager.instance == null || !SettingsManager.instance.useCustomTheme)
        {
            if (FirebaseController.NewTheme)
                ThemeManager.instance.ChangeNewTheme();
            else
                ThemeManager.instance.ChangeTheme();
        }

        UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.GamePlay);
        UiManagerNew.Instance.tapToStart.SetActive(true);
        // From here, LateUpdate waits for the tap that calls StartGame.
        waitingForTap = true;
    }

    private void StartGame()
    {
        // Cleared first, so taps in later frames do not start the race again.
        waitingForTap = false;
        UiManagerNew.Instance.tapToStart.SetActive(false);

        // The record timer starts on the tap, not when the level is built.
        if (isRecordMode)
            MapRecordManager.Instance.StartTimer();

        GameStartedEvent?.Invoke(currentLevel);
    }

    private void OnLapFinished(Controller runner)
    {
        // Dead runners, and runners already finished or out, are ignored, so no runner is counted
        // twice.
        if (!runner.IsPlayerAlive() || finishedPlayers.Contains(runner))
            return;

        if (gameMode == GameMode.battleRoyale && !isBonusMode && !isRecordMode)
        {
            // When the leader starts a new lap, the last live runner is out.
            if (runner.GetLapCount() <= leaderLapCount)
                return;

            // Example: the leader reaches lap 2 while leaderLapCount is 1, so one runner goes out.
            // Others reaching lap 2 later return above.
            leaderLapCount = runner.GetLapCount();
            EliminateLastPlayer();
            return;
        }

        // The first finisher is told it won, and later ones are not.
        if (runner.GetLapCount() < lapCount)
            return;

        finishedPlayers.Add(runner);
        runner.FinishGame(finishedPlayers.Count == 1);

        // The player's rank is their finishing place: the third runner over the line gets 3.
        if (!runner.isAIPlayer)
            PlayerRaceOver(finishedPlayers.Count);
    }

    private void EliminateLastPlayer()
    {
        // The runners still in the race, in activePlayers order.
        var livePlayers = activePlayers.FindAll(p => !finishedPlayers.Contains(p));

        // The last one left is not out: it wins.
        if (livePlayers.Count > 1)
        {
            // The highest rank number is last place. OrderBy is stable, so on a tie the runner
            // later in activePlayers goes out.
            var lastPlayer = livePlayers.OrderBy(p => p.GetPlayerRank()).Last();

            lastPlayer.Die();
            finishedPlayers.Add(lastPlayer);

            // The player's rank is the live count before removal: out of 4 live runners, the
            // player places 4th.
            if (!lastPlayer.isAIPlayer)
                PlayerRaceOver(livePlayers.Count);

            livePlayers.Remove(lastPlayer);
        }

        // With 3 live runners, one goes out and 2 remain, so the race goes on. With 2, one goes
        // out and the other wins at once.
        if (livePlayers.Count != 1)
            return;

        var winner = livePlayers[0];
        // Added last, so the winner ends GetFinishedPlayers.
        finishedPlayers.Add(winner);
        winner.FinishRace(true);

        if (!winner.isAIPlayer)
            PlayerRaceOver(1);
    }

    private void PlayerRaceOver(int rank)
    {
        if (isRecordMode)
        {
            // Record runs stop the map's timer and return before GameCount, so they do not move
            // the bonus schedule.
            MapRecordManager.Instance.EndTimer(currentMapIndex, true);
            UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.WorldRecord);
            UiManagerNew.Instance.worldRecordUi.SetEndPanel();
            return;
        }

        // Counted before the bonus check, so bonus runs also count toward the next bonus.
        Values.GameCount++;

        if (isBonusMode)
        {
            UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.BonusFinish);
            UiManagerNew.Instance.bonusFinishUi.SetupPanel(CoinManager.instance.collectedCoinCountInOneLevel);
            return;
        }

        GameFinishedEvent?.Invoke(gameMode, rank);
        // Only first place counts as a won race for the season.
        SeasonManager.Instance.RaceFinished(rank == 1);

        UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.Finish);
        UiManagerNew.Instance.finishUi.UpdateFinishUi(gameMode, rank);
    }

    public void RestartBonusLevel()
    {
        // isBonusMode is left as it is, so this rebuilds a bonus level only while a bonus run is
        // current.
        CreateLevel(1);
    }

    public void ExitOnBonus()
    {
        isBonusMode = false;
        UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu);
    }

    public void StartGameToWorldRecord(int mapID)
    {
        isRecordMode = true;
        isBonusMode = false;
        // mapID is used directly as the index into levels.
        recordMapIndex = mapID;
        CreateLevel(1);
    }

    public void SetUserActionOnFinish(UserActionOnFinish action)
    {
        switch (action)
        {
            case UserActionOnFinish.Exit:
                // Exiting after a failed race fails the season; any other outcome leaves it as it
                // is.
                if (SeasonManager.Instance.GameFinishState == GameFinishState.Failed)
                    SeasonManager.Instance.FailSeason();

                UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu);
                break;
            case UserActionOnFinish.TryAgain:
                // Past the first stage the retry, which keeps the stage, costs a rewarded ad.
                if (SeasonManager.CurrentStage > 0 && FirebaseController.SeasonRewardedStatus)
                    AdManager.instance.showRewarded(StartSearching);
                else
                    StartSearching();
                break;
            case UserActionOnFinish.NextLevel:
                StartSearching();
                break;
            case UserActionOnFinish.CompleteSeason:
                // GetCurrentMapID is read before SeasonManager.CompleteSeason runs, so it gives
                // the map of the season as it stood at the finish.
                AddCompletedMap(GetCurrentMapID());
                SeasonManager.Instance.CompleteSeason();
                showMapPopup = true;
                UiManagerNew.Instance.ShowPanel(UiManagerNew.UiPanelType.MainMenu);
                break;
        }
    }

    private void AddCompletedMap(int mapID)
    {
        // Ids are kept as one string with "_" after each: adding 0 and then 3 gives "0_3_". An id
        // already listed is skipped.
        if (!Values.GetCompletedMapIDs().Contains(mapID))
            Values.CompletedMapIDs += mapID + "_";
    }
}
