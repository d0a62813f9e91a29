/// <summary>
/// A runner component that Controller stops when the runner is reset.
/// </summary>
public interface IStopControl
{
    void StopControl();
}
