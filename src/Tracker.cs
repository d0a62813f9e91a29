/*
 * Static reporting hooks for ad events. Only the two click methods send an Adjust event, each with
 * a fixed event token string.
 */
using UnityEngine;

public class Tracker
{
    public static void TrackInterstitialsShown()
    {
    }

    public static void TrackInterstitialsClicked()
    {
        com.adjust.sdk.Adjust.trackEvent(new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_INTERSTITIAL_CLICKED"));
    }

    public static void TrackRewardedVideoShown()
    {
    }

    public static void TrackRewardedVideoClicked()
    {
        com.adjust.sdk.Adjust.trackEvent(new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_REWARDED_CLICKED"));
    }
}
