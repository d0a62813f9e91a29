/// <summary>
/// Kind of coin, held in each Coin's public type field.
/// </summary>
public enum CoinType
{
    Normal,
    Bonus
}
