/// <summary>
/// Polled each frame; returning true keeps waiting.
/// </summary>
public delegate bool CustomWaitDelegate();
