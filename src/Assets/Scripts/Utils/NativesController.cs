/*
 * Persistent object that, once Init is called, counts a session, connects to Google Play through
 * the Android implementation of INatives, and on success loads achievements and starts the
 * cloud-save loads. When the app goes to the background it saves PlayerPrefs, pushes user data to
 * the cloud and reschedules three reminder notifications, keeping their ids in PlayerPrefs. At
 * launch the id of the notification that opened the app is compared with those stored ids, and a
 * match is reported to analytics. Awake must run before Init, because Init and the callbacks use
 * the objects Awake finds.
 */
using System;
using Assets.Scripts.Data;
using SA.Common.Pattern;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class NativesController : MonoBehaviour
    {
        private const string ChurnPrevention1 = "churn_prevention_1";
        private const string ChurnPrevention2 = "churn_prevention_2";
        private const string ChurnPrevention3 = "churn_prevention_3";
        /// <summary>
        /// Delays are in seconds: 24*60*60 = 86400, 3*24*60*60 = 259200 and 7*24*60*60 = 604800.
        /// </summary>
        private const int Hours24 = 24*60*60; //24 hours
        private const int Hours72 = 3*24*60*60; //Hours72
        private const int Week = 7*24*60*60; //Week
        private INatives _natives;
        private AnalyticsController _analyticsController;
        private UserData _userData;
        /// <summary>
        /// The order matches the ids stored under these keys in SetupLocalNotifications, and
        /// OnNotificationIdLoaded reports the first key in this order whose stored id matches.
        /// </summary>
        private readonly string[] _churnPreventions = { ChurnPrevention1, ChurnPrevention2, ChurnPrevention3 };
        public AchievementController AchievementController { get; private set; }
        private GooglePlaySaveController _googlePlaySaveController;
        public GooglePlaySaveController GooglePlaySaveController
        {
            get { return _googlePlaySaveController; }
        }

        private ICloudSaveController _cloudSaveController;

        public ICloudSaveController ICloudSaveController
        {
            get { return _cloudSaveController; }
        }


        /// <summary>
        /// Init, InitCloud and OnNotificationIdLoaded dereference these fields, so the matching
        /// objects must already exist in the scene when Awake runs.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            _userData = FindObjectOfType<UserData>();
            _analyticsController = FindObjectOfType<AnalyticsController>();
            _googlePlaySaveController = FindObjectOfType<GooglePlaySaveController>();
            _cloudSaveController = FindObjectOfType<ICloudSaveController>();
        }

        

        /// <summary>
        /// Each call adds one to Session and creates a fresh AndroidNatives.
        /// </summary>
        public void Init()
        {
            _userData.Session ++;
            AchievementController = new AchievementController();
            _natives = new AndroidNatives();
            // Connect returns at once, without raising ActionConnected, when Google Play is
            // already connected; in that case achievements and cloud loading are not started from
            // here.
            _natives.ActionConnected += ActionConnected;
            _natives.Connect();
            // The handler is attached before the load is requested, so an id reported during
            // LoadAppLaunchNotificationId still reaches OnNotificationIdLoaded.
            _natives.OnNotificationIdLoaded += OnNotificationIdLoaded;
            _natives.LoadAppLaunchNotificationId();
        }
        

        private void OnApplicationPause(bool pauseStatus)
        {
            // Only the move to the background (pauseStatus true) does work; resuming returns
            // straight away.
            if (!pauseStatus) return;
            PlayerPrefs.Save();
            // A failed cloud save is logged and swallowed, so the reminders below are still
            // rescheduled.
            try
            {
                FindObjectOfType<UserData>().SaveOnTheCloud();
            }
            catch (Exception e)
            {
                Debug.Log("OnApplicationPause : "+e.Message);
            }
            SetupLocalNotifications();
        }

        /// <summary>
        /// Does nothing before Init. Cancelling the stored three first keeps repeated pauses from
        /// stacking reminders, and leaves the free-hint notification. Ids are stored so the next
        /// launch can tell which reminder opened the app.
        /// </summary>
        private void SetupLocalNotifications()
        {
            if (_natives != null)
            {
                foreach (string churnPrevention in _churnPreventions)
                {
                    // PlayerPrefs.GetInt returns 0 for a key that was never set, so on the first
                    // pause id 0 is passed to cancel.
                    _natives.CancelLocalNotification(PlayerPrefs.GetInt(churnPrevention));
                }

                int id1 = _natives.ScheduleLocalNotification("Roofbot", "Help Roofie rise!", Hours24);
                int id2 = _natives.ScheduleLocalNotification("Roofbot", "So many levels to go. Surely you can spare a few moments to help Roofie out?", Hours72);
                int id3 = _natives.ScheduleLocalNotification("Roofbot", "Special new levels have been unlocked. Let’s get playing!", Week);

                PlayerPrefs.SetInt(ChurnPrevention1, id1);
                PlayerPrefs.SetInt(ChurnPrevention2, id2);
                PlayerPrefs.SetInt(ChurnPrevention3, id3);
            }
        }

        /// <summary>
        /// Unlike SetupLocalNotifications this does not check _natives, so it must only be called
        /// after Init; the delay in seconds comes from the user data.
        /// </summary>
        public void SetupVideoAvailableNotification()
        {
            _natives.ScheduleLocalNotification("Roofbot", "Come back now to get a FREE HINT!", _userData.SecondsToWaitBeforeFreeHintOffered);
        }

        private void OnNotificationIdLoaded(int notificationid)
        {
            foreach (var churnPrevention in _churnPreventions)
            {
                // An id of -1 is never reported, even if a key holds -1. Example: with stored ids
                // 5, 6 and 7, a launch id of 6 sends the event for the second key, and break stops
                // after that single match.
                if (notificationid != -1 && notificationid == PlayerPrefs.GetInt(churnPrevention))
                {
                    _analyticsController.SendLocalNotificationIdLoadedEvent(churnPrevention);
                    break;
                }
            }
        }

        /// <summary>
        /// On success achievements load before the cloud saves; on failure the result is only
        /// logged.
        /// </summary>
        private void ActionConnected(bool isSuccess)
        {
            if (isSuccess)
            {
                Debug.Log("Connected!");
                AchievementController.LoadAchievements();
                InitCloud();
            }
            else
            {
                Debug.Log("Cnnection failed");
            }
        }

        private void InitCloud()
        {
            _userData.InitCloud();
            // iCloud first: the first merge saves to both clouds at once, while the Google Play
            // snapshot is written only at the end of the frame, after its listing is read.
            ICloudSaveController.Load();
            GooglePlaySaveController.Load();
        }

        /// <summary>
        /// Wraps the platform calls that NativesController needs; Init always creates the
        /// AndroidNatives implementation.
        /// </summary>
        private interface INatives
        {
            event Action<bool> ActionConnected;
            void Connect();
            int ScheduleLocalNotification(string title, string message, int seconds);
            void CancelLocalNotification(int id);

            /// <summary>
            /// OnNotificationIdLoaded is a settable delegate property rather than an event, so the
            /// owner attaches to it with += like an event.
            /// </summary>
            Action<int> OnNotificationIdLoaded { get; set; }
            void LoadAppLaunchNotificationId();
        }

        private class AndroidNatives : INatives
        {
            public event Action<bool> ActionConnected;

            public void Connect()
            {
                if (Singleton<GooglePlayConnection>.Instance.IsConnected)
                {
                    return;
                }

                // Removing before adding keeps a single subscription to the static event when
                // Connect runs more than once.
                GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
                GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
                Singleton<GooglePlayConnection>.Instance.Connect();

            }

            public int ScheduleLocalNotification(string title, string message, int seconds)
            {
                var builder = new AndroidNotificationBuilder(Singleton<AndroidNotificationManager>.Instance.GetNextId, title, message, seconds);
                builder.SetIconName("ic_stat");
                builder.SetVibration(true);
                // Returns the id that the manager assigns; SetupLocalNotifications stores it for
                // cancelling later.
                return Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(builder);
            }

            public void CancelLocalNotification(int id)
            {
                Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(id);
            }

            public Action<int> OnNotificationIdLoaded { get; set; }

            public void LoadAppLaunchNotificationId()
            {
                // Subscribes before asking for the id, so a reply raised inside the call is
                // forwarded.
                Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded += OnNotificationIdLoadedInternal;
                Singleton<AndroidNotificationManager>.Instance.LocadAppLaunchNotificationId();
            }

            private void OnNotificationIdLoadedInternal(int notificationid)
            {
                // Skips forwarding when nothing has been assigned to OnNotificationIdLoaded.
                if (OnNotificationIdLoaded != null)
                {
                    OnNotificationIdLoaded(notificationid);
                }
            }



            private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
            {
                if (result.IsSuccess)
                {
                    Debug.Log("Connected!");
                }
                else
                {
                    Debug.Log("Cnnection failed with code: " + result.code);
                }

                // Only the success flag is passed on; the error code appears only in the log
                // above.
                if (ActionConnected != null)
                {
                    ActionConnected(result.IsSuccess);
                }
            }
        }
       
    }
}
