// Stand-in for the game's AdManager (the ad network): a rewarded ad is always ready; showing an ad
// logs a line and then calls the callback at once, as if the ad was watched to the end.
using System;
using UnityEngine;

public class AdManager
{
    public static AdManager instance = new AdManager();

    public bool isRewardedReady()
    {
        return true;
    }

    public void showRewarded(Action onRewarded)
    {
        Debug.Log("Ad: rewarded shown");
        onRewarded?.Invoke();
    }

    public void showInterstitial(Action onClosed)
    {
        Debug.Log("Ad: interstitial shown");
        onClosed?.Invoke();
    }
}
