// A stand-in for the two ad services, which are not rebuilt: no ad is shown, and each call prints
// one line naming what it was asked for.
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId, bool testMode)
        {
            Console.WriteLine("[ads] video ads initialized for game " + gameId + (testMode ? " in test mode" : string.Empty));
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("[ads] video ad shown from placement " + (placementId ?? "(default)"));
        }
    }
}

public static class AppnextVideoAndroid
{
    public static void cacheInterstitial(string placementId, int unused)
    {
        Console.WriteLine("[ads] interstitial cached for placement " + placementId);
    }

    public static void showInterstitial(string placementId, int unused)
    {
        Console.WriteLine("[ads] interstitial shown from placement " + placementId);
    }
}
