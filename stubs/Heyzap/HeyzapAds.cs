// Stand-in for the ad network's SDK (Heyzap: HeyzapAds, HZBannerAd, HZIncentivizedAd,
// HZInterstitialAd). No network: it prints what it shows and answers the listeners on a later
// frame (UnityEngine.Engine.OnFrame): banner "loaded", rewarded video "available" after Fetch and
// "incentivized_result_complete" when shown; an interstitial is shown at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        static readonly List<Action> queue = new List<Action>();

        /// <summary>A new session: nothing queued or fetched from an earlier one.</summary>
        public static void Start(string publisherId, int options)
        {
            queue.Clear();
            HZIncentivizedAd.available = false;
            Engine.Log("ads: started");
        }

        internal static void Later(Action a)
        {
            Engine.OnFrame -= Tick;
            Engine.OnFrame += Tick;
            queue.Add(a);
        }

        static void Tick()
        {
            List<Action> now = new List<Action>(queue);
            queue.Clear();
            foreach (Action a in now) Engine.Guard(a);
        }
    }

    public class HZBannerShowOptions
    {
        public string Position;
    }

    public static class HZBannerAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);
        static AdDisplayListener listener;

        public static void SetDisplayListener(AdDisplayListener l) { listener = l; }

        public static void ShowWithOptions(HZBannerShowOptions options)
        {
            Engine.Log("ads: banner shown at " + options.Position);
            HeyzapAds.Later(() => { if (listener != null) listener("loaded", "default"); });
        }

        public static void Destroy()
        {
            Engine.Log("ads: banner removed");
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);
        static AdDisplayListener listener;
        internal static bool available;

        public static void SetDisplayListener(AdDisplayListener l) { listener = l; }

        public static void Fetch()
        {
            HeyzapAds.Later(() =>
            {
                available = true;
                if (listener != null) listener("available", "default");
            });
        }

        public static bool IsAvailable() { return available; }

        public static void Show()
        {
            available = false;
            Engine.Log("ads: rewarded video shown");
            HeyzapAds.Later(() => { if (listener != null) listener("incentivized_result_complete", "default"); });
        }
    }

    public static class HZInterstitialAd
    {
        public static void Show()
        {
            Engine.Log("ads: interstitial shown");
        }
    }
}
