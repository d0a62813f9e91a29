/// <summary>
/// The four actions a user can pick when play finishes.
/// </summary>
public enum UserActionOnFinish
{
    Exit,
    TryAgain,
    CompleteSeason,
    NextLevel
}
