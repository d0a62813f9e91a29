/// <summary>
/// Race outcome; on exit, Failed makes GameManager fail the whole season.
/// </summary>
public enum GameFinishState
{
    Failed,
    LevelCompleted,
    SeasonCompleted
}
