/// <summary>
/// Called each frame with the time elapsed; returning true keeps the loop going.
/// </summary>
public delegate bool CustomUpdateDelegate(float timeElapsed);
