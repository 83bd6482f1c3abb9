// Stand-in for the Heyzap ads SDK (HeyzapAds, HZIncentivizedAd, HZInterstitialAd, HZBannerAd,
// HZBannerShowOptions), written from its callers. Fetch loads an ad at once; Show plays the
// loaded one through the display listener's states.
using UnityEngine;

namespace Heyzap
{
    public delegate void AdDisplayListener(string state, string tag);

    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        static HeyzapAds()
        {
            Engine.OnReset(() => PublisherId = null);
        }

        /// <summary>The publisher id given to Start in this run, null before.</summary>
        public static string PublisherId { get; private set; }

        public static void Start(string publisherId, int flags)
        {
            PublisherId = publisherId;
            Debug.Log("Heyzap: started for " + publisherId);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap: mediation test suite");
        }

        /// <summary>
        /// Plays an ad: "show", "audio_starting", "audio_finished", "incentivized_result_complete"
        /// (rewarded only), "hide".
        /// </summary>
        internal static void Play(AdDisplayListener listener, string kind, bool rewarded)
        {
            Debug.Log("Heyzap: " + kind + " ad shown");
            string[] states = rewarded
                ? new[] { "show", "audio_starting", "audio_finished", "incentivized_result_complete", "hide" }
                : new[] { "show", "audio_starting", "audio_finished", "hide" };
            foreach (string state in states)
            {
                if (listener != null)
                {
                    listener(state, "default");
                }
            }
        }
    }

    public static class HZIncentivizedAd
    {
        private static AdDisplayListener _listener;
        private static bool _loaded;

        static HZIncentivizedAd()
        {
            Engine.OnReset(() => _loaded = false);
        }

        public static void Fetch()
        {
            _loaded = true;
        }

        public static bool IsAvailable()
        {
            return _loaded;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            _listener = listener;
        }

        public static void Show()
        {
            if (_loaded)
            {
                _loaded = false;
                HeyzapAds.Play(_listener, "rewarded", true);
            }
        }
    }

    public static class HZInterstitialAd
    {
        private static AdDisplayListener _listener;
        private static bool _loaded;

        static HZInterstitialAd()
        {
            Engine.OnReset(() => _loaded = false);
        }

        public static void Fetch()
        {
            _loaded = true;
        }

        public static bool IsAvailable()
        {
            return _loaded;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            _listener = listener;
        }

        public static void Show()
        {
            if (_loaded)
            {
                _loaded = false;
                HeyzapAds.Play(_listener, "interstitial", false);
            }
        }
    }

    public class HZBannerShowOptions
    {
        public string Position;
    }

    public static class HZBannerAd
    {
        static HZBannerAd()
        {
            Engine.OnReset(() => IsShowing = false);
        }

        public static bool IsShowing { get; private set; }

        public static void ShowWithOptions(HZBannerShowOptions options)
        {
            IsShowing = true;
            Debug.Log("Heyzap: banner shown at " + options.Position);
        }

        public static void Hide()
        {
            IsShowing = false;
            Debug.Log("Heyzap: banner hidden");
        }
    }
}
