// Stand-in for the Chartboost SDK: no network is reached. Whether the network has an ad is plain
// state, and PlayerCloses() stands for the player closing what is on screen.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");
        readonly string name;

        public CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum CBImpressionError { NoAdFound }

    public static class Chartboost
    {
        public static bool networkHasAds = true;
        static readonly HashSet<CBLocation> cached = new HashSet<CBLocation>();
        static CBLocation interstitialOnScreen;
        static bool moreAppsOnScreen;

        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<string> didDisplayInterstitial;
        public static event Action<CBImpressionError> didFailToLoadMoreApps;

        public static bool isImpressionVisible()
        {
            return interstitialOnScreen != null || moreAppsOnScreen;
        }

        public static bool hasInterstitial(CBLocation location)
        {
            return cached.Contains(location);
        }

        public static void cacheInterstitial(CBLocation location)
        {
            if (networkHasAds)
            { cached.Add(location); }
            else
            { didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound); }
        }

        public static void showInterstitial(CBLocation location)
        {
            if (cached.Remove(location))
            {
                interstitialOnScreen = location;
                didDisplayInterstitial?.Invoke(location.ToString());
            }
        }

        public static void cacheMoreApps(CBLocation location)
        {
            if (!networkHasAds)
            { didFailToLoadMoreApps?.Invoke(CBImpressionError.NoAdFound); }
        }

        public static void showMoreApps(CBLocation location)
        {
            cacheMoreApps(location);
            moreAppsOnScreen = networkHasAds;
        }

        public static void PlayerCloses()
        {
            CBLocation location = interstitialOnScreen;
            interstitialOnScreen = null;
            moreAppsOnScreen = false;
            if (location != null)
            {
                didDismissInterstitial?.Invoke(location);
                didCloseInterstitial?.Invoke(location);
            }
        }
    }
}
