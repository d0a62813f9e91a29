using System;
using UnityEngine;

/// <summary>
/// A season is a row of stages; each won race completes one. Season and stage are kept in
/// PlayerPrefs.
/// </summary>
public class SeasonManager : MonoBehaviour
{
    public static SeasonManager Instance;

    [SerializeField] private int stageCountInSeason = 3;

    public event Action<int> OnStageCompleted;
    public event Action<int> OnSeasonCompleted;
    public event Action<int> OnSeasonFailed;

    public GameFinishState GameFinishState { get; private set; }

    public static int CurrentSeason
    {
        get => PlayerPrefs.GetInt("CurrentSeason", 1);
        set => PlayerPrefs.SetInt("CurrentSeason", value);
    }

    public static int CurrentStage
    {
        get => PlayerPrefs.GetInt("CurrentStage", 0);
        set => PlayerPrefs.SetInt("CurrentStage", value);
    }

    public int StageCountInCurrentSeason => stageCountInSeason;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// A win completes the current stage; the last stage's win completes the season.
    /// </summary>
    public void RaceFinished(bool isWin)
    {
        if (!isWin)
        {
            GameFinishState = GameFinishState.Failed;
            return;
        }

        GameFinishState = CurrentStage + 1 >= StageCountInCurrentSeason
            ? GameFinishState.SeasonCompleted
            : GameFinishState.LevelCompleted;

        CurrentStage++;
        OnStageCompleted?.Invoke(CurrentStage);
    }

    public void CompleteSeason()
    {
        CurrentSeason++;
        CurrentStage = 0;
        OnSeasonCompleted?.Invoke(CurrentSeason);
    }

    /// <summary>
    /// Leaving after a lost race loses the season's stages.
    /// </summary>
    public void FailSeason()
    {
        CurrentStage = 0;
        OnSeasonFailed?.Invoke(CurrentSeason);
    }
}
