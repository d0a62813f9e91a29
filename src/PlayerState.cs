/// <summary>
/// A runner's movement state. OnGround and OnAir come from the ground check; the others are set by
/// the platforms that hold the runner.
/// </summary>
public enum PlayerState
{
    OnGround,
    OnAir,
    OnZipline,
    OnLadder,
    OnPole,
    ClimbingUp,
    ClimbingDown
}
