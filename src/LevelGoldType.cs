/// <summary>
/// Gold CreateLevel sets per level: Bonus, Normal, or None.
/// </summary>
public enum LevelGoldType
{
    None,
    Normal,
    Bonus
}
