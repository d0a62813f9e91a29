// Stand-in for the game's FirebaseController (Firebase Remote Config): each remote value is fixed
// at the default that turns its feature on. NewTheme is also switched by the settings panel.
public static class FirebaseController
{
    public static int AIMaxValue => 100;

    public static int BattleRoyalePlayerCount => 5;

    public static int LapCountOnBonus => 2;

    public static int BackgroundType => 0;

    public static bool InGameGold => true;

    public static bool IndicatorOn => true;

    public static bool NewTheme { get; set; } = true;

    public static bool RecordOn => true;

    public static bool SeasonRewardedStatus => true;

    public static bool ShowEliminatePlayer => true;

    public static bool ShowLapOnBR => true;

    public static bool ShowRecordOnFinishUi => true;
}
