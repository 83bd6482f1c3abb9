// Stand-in for the Heyzap ads SDK (HeyzapAds, HZIncentivizedAd, HZInterstitialAd, HZBannerAd,
// HZBannerShowOptions), written from its callers. Fetch loads an ad at once; Show plays the
// loaded one through the display listener's states and uses it up.
using UnityEngine;

namespace Heyzap
{
    public delegate void AdDisplayListener(string state, string tag);

    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public static void Start(string publisherId, int flags)
        {
            Debug.Log("Heyzap: started for " + publisherId);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap: mediation test suite");
        }
    }

    // The state of one ad kind (its loaded ad and listener), shared by the stand-in's two kinds.
    public abstract class HZAd<T>
    {
        private static AdDisplayListener _listener;
        private static bool _loaded;

        static HZAd()
        {
            Engine.OnReset(() =>
            {
                _loaded = false;
                _listener = null;
            });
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

        // "show", "audio_starting", "audio_finished", "incentivized_result_complete" (rewarded
        // only), "hide".
        public static void Show()
        {
            if (!_loaded)
            {
                return;
            }
            _loaded = false;
            bool rewarded = typeof(T) == typeof(HZIncentivizedAd);
            Debug.Log("Heyzap: " + typeof(T).Name + " shown");
            foreach (string state in new[] { "show", "audio_starting", "audio_finished", rewarded ? "incentivized_result_complete" : null, "hide" })
            {
                if (state != null)
                {
                    _listener?.Invoke(state, "default");
                }
            }
        }
    }

    public sealed class HZIncentivizedAd : HZAd<HZIncentivizedAd>
    {
    }

    public sealed class HZInterstitialAd : HZAd<HZInterstitialAd>
    {
    }

    public class HZBannerShowOptions
    {
        public string Position;
    }

    public static class HZBannerAd
    {
        public static void ShowWithOptions(HZBannerShowOptions options)
        {
            Debug.Log("Heyzap: banner shown at " + options.Position);
        }

        public static void Hide()
        {
            Debug.Log("Heyzap: banner hidden");
        }
    }
}
