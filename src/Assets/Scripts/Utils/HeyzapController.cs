/*
 * Wraps the Heyzap ad SDK. It starts the SDK, shows bottom banners, rewarded videos and
 * rate-limited interstitials, and pauses game audio while an ad plays sound. An interstitial needs
 * all of these: ads not removed, a level past _levelsPlayedBeforeShowAd, enough counted calls, and
 * enough seconds since the last one. UpdatePlayFabData can replace the level and attempt
 * thresholds at run time.
 */
using System;
using System.Collections.Generic;
using Heyzap;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class HeyzapController : MonoBehaviour
    {
        [SerializeField]
        private string _publisherId;
        [SerializeField]
        private int _levelsPlayedBeforeShowAd;
        [SerializeField]
        private int _attemptCountForAd;
        /// <summary>
        /// Seconds, compared with the time since the last interstitial, or since Awake if none has
        /// been shown.
        /// </summary>
        [SerializeField]
        private int _interstitialAdTimeThreshold;
        private int _loseCount;

        private Action _videoCallback;

        private HZBannerShowOptions _showOptions;

        private UserData _userData;

        private DateTime _interstitialAdShownTimestamp;

        private void Awake()
        {
            HeyzapAds.Start(_publisherId, HeyzapAds.FLAG_NO_OPTIONS);
            HZIncentivizedAd.Fetch();
            HZIncentivizedAd.SetDisplayListener(IncentivizedListener);
            HZInterstitialAd.SetDisplayListener(InterstitialListener);
            this._userData = FindObjectOfType<UserData>();
            // Starting the clock here means no interstitial appears in the first
            // _interstitialAdTimeThreshold seconds after launch.
            this._interstitialAdShownTimestamp = DateTime.Now;
            DontDestroyOnLoad(this);
        }

        public void IncentivizedListener(string state, string tag)
        {
            switch (state)
            {
                case "incentivized_result_complete":
                    Debug.Log("VideoState " + state);
                    // Runs the callback stored by the latest ShowIncentivizedAd call, and only
                    // when the video reports completion.
                    _videoCallback();
                    break;
            }
            CheckAudio(state);
        }

        private void InterstitialListener(string state, string tag)
        {
            this.CheckAudio(state);
            switch (state)
            {
                case "hide":
                    _userData.IncrementInterstitialClosed();
                    break;
                case "show":
                    break;
                case "available":
                    break;
            }
        }

        private void Start()
        {
            this._showOptions = new HZBannerShowOptions();
            this._showOptions.Position = "bottom";
        }

        public void ShowInterstitialAd()
        {
            // Short-circuit order matters: _loseCount goes up only when ads are on and the level
            // is past the threshold. Example with _attemptCountForAd 3: the first two such calls
            // return early. From the third call on, an ad shows once the time threshold has
            // passed, and the counter keeps rising meanwhile.
            if (this._userData.AdsRemoved ||
                this._userData.SelectedLevel <= this._levelsPlayedBeforeShowAd ||
                (++this._loseCount < this._attemptCountForAd ||
                (DateTime.Now - this._interstitialAdShownTimestamp).TotalSeconds < this._interstitialAdTimeThreshold))
            {
                return;
            }
            // When no ad is ready, it requests one and returns without resetting the counter, so
            // the next call tries again.
            if (!HZInterstitialAd.IsAvailable())
            {
                HZInterstitialAd.Fetch();
                return;
            }
            this._loseCount = 0;
            HZInterstitialAd.Show();
            this._interstitialAdShownTimestamp = DateTime.Now;
        }

        public void ShowBanner()
        {
            HZBannerAd.ShowWithOptions(this._showOptions);
        }

        public bool ShowIncentivizedAd(Action callback)
        {
            // The callback is stored even when no video is ready and false is returned.
            this._videoCallback = callback;
            HZIncentivizedAd.Fetch();
            if (HZIncentivizedAd.IsAvailable())
            {
                HZIncentivizedAd.Show();
                this._userData.IncentivizedAdShownTimestamp = DateTime.Now;
                return true;
            }
            return false;
        }

        public bool IsIncentivizedAvailable()
        {
            Debug.Log("IncentivizedIsAvailable "+HZIncentivizedAd.IsAvailable());
            HZIncentivizedAd.Fetch();
            return HZIncentivizedAd.IsAvailable();
        }

        public void HideBanner()
        {
            HZBannerAd.Hide();
        }

        public void ShowMediationTestSuite()
        {
            HeyzapAds.ShowMediationTestSuite();
        }

        private void CheckAudio(string state)
        {
            // AudioListener.pause mutes all game audio until the ad reports that its audio has
            // finished.
            if (state.Equals("audio_starting"))
            {
                AudioListener.pause = true;
            }
            else if (state.Equals("audio_finished"))
            {
                AudioListener.pause = false;
            }
        }

        public void UpdatePlayFabData(Dictionary<string, string> data)
        {
            // A missing key or a non-numeric value throws and is ignored. If only the second read
            // fails, the first new value stays applied.
            try
            {
                this._levelsPlayedBeforeShowAd = Convert.ToInt32(data[PlayFabController.LevelsPlayedBeforeShowAd]);
                this._attemptCountForAd = Convert.ToInt32(data[PlayFabController.RestartLevelsBeforeShowAd]);
            }
            catch (Exception)
            {
            }
        }
    }
}
