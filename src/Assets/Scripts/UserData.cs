/*
 * Keeps the player's progress and settings in PlayerPrefs and raises events when some of them
 * change. Most properties read or write a PlayerPrefs key on every access, but the selected levels
 * and the unlocked levels are cached in fields that Awake loads. InitCloud subscribes to the
 * Google Play and iCloud save controllers. Their first load or conflict event hands the remote
 * data to SyncProgress, which merges it into the local data by keeping the higher unlocked levels.
 * After that first sync, SaveOnTheCloud pushes the local data to both services.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Game.VO;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts
{
	public class UserData : MonoBehaviour
	{
		public const string IsIntroLevelPassedKey = "isIntroLevelPassed";
		public const string IsUndoIntroducedKey = "isUndoIntroduced";
		public const string IsNotifyPopupShownKey = "isNotifyPopupShown";
		public const string IsChristmasPopupShownKey = "isChristmasPopupShownKey";
		public const string IsNotifyEnableKey = "isNotifyEnabled";
		public const string IsPromoClickedKey = "promoClickedKey";
		public const string IsRatedKey = "isRated";
		public const string IsIntroVideoWatchedKey = "isVideoWatched";
		public const string IsChristmasMapKey = "isChristmasMapKey";
		public const string InterstitialClosedKey = "intersticialsClosed";
		public const string LevelFailedKey = "levelFailedKey";
		public const string ShowMechanics1PopupKey = "showMechanics1PopupKey";
		public const string ShowMechanics2PopupKey = "showMechanics2PopupKey";
		public const string IsPremiumKey              = "isPremium";
		public const string IsDeprecatedKey           = "IsDeprecatedKey";
		public const string IsRateShown10Key          = "isRateShown10";
		public const string IsRateShown20Key          = "isRateShown20";
		public const string IsRateShown100Key          = "isRateShown100";
		public const string IsFullScreenKey           = "isFullscreenKey";
		public const string IsMusicOnKey              = "isMusicOn";
		public const string IsSoundOnKey              = "isSoundOn";
		public const string AdsRemovedKey             = "adsRemoved";
		public const string WeakDeviceKey             = "weakDevice";
		public const string SessionKey                = "sessionKey";
		public const string IncentivizedAdShownTimestampKey = "incentivizedAdShownTimestamp";
		
		private const string CurrentLevelKey          = "currentLevel";
		private const string LastLevelKey             = "lastLevel";
		private const string LastChristmasLevelKey    = "lastChristmasLevel";
		private const string CurrentChristmasLevelKey = "currentChristmasLevel";

		private const string HintAvailableKey         = "hintsAvailable";
		private const string SelectedLanguageKey      = "selectedLanguageKey";
		private const string SelectedResolutionKey    = "selectedResolutionKey";
		private const string GotBonusHintKey          = "getBonusHint";
		private const string BoardHintPrefix          = "getBoardHint";
		private const string LastLevelSteamKey        = "lastunlockedlevel";

		/// <summary>
		/// These thresholds are mutable statics shared by every instance. The free-level checks in
		/// DecreaseSelectedLevelForNotPremiumUsers and SyncProgress are measured against them.
		/// </summary>
		public static int LAST_FREE_LEVEL_NUMBER = 19;
		public static int LAST_FREE_CHRISTMAS_LEVEL_NUMBER = 2;
		public static int CHRISTMAS_POPUP_LEVEL = 12;
		public static int NEW_MECHANICS_2_LEVEL;
		public static int NEW_MECHANICS_1_LEVEL = 10;

		public bool IsDemo;
		public event HintsUpdatedAction                HintsUpdated;
		public event LanguageUpdatedAction             LanguageUpdated;
		public event PremiumPurchasedAction            PremiumPurchasedListener;
		public event DeprecatedVersionAction           DeprecatedVersionListener;
		public event InterstitialClosedAction          InterstitialClosedListener;
		public event LevelFailedAction                 LevelFailedListener;

		/// <summary>
		/// NonSerialized stops Unity from saving these public fields with the scene or showing them
		/// in the inspector, so each run starts them at false.
		/// </summary>
		[NonSerialized]
		public bool IsGamePassed;
		[NonSerialized]
		public bool IsChristmasPackPassed;

		private int              _selectedLevel;
		private int              _selectedChristmasLevel;

		/// <summary>
		/// Holds the unlocked normal and Christmas levels. Awake fills it from PlayerPrefs,
		/// SyncProgress raises it from remote data, and SaveOnTheCloud sends it to both cloud
		/// services.
		/// </summary>
		private GameDataVO _gameData;
		private int              _selectedLanguage;
		private NativesController _nativesController;
		private SteamworksWrapper _steamController;
		/// <summary>
		/// Stays false until SyncProgress has run once. Until then SaveOnTheCloud does nothing, so
		/// local data is never uploaded before the remote copy has been merged.
		/// </summary>
		private bool _isSynced;

		/// <summary>
		/// Stores a per-level flag under the prefix followed by the level number, for example the
		/// prefix plus "7" for level 7. It then adds one hint through HintsAvailable, which raises
		/// HintsUpdated. The flag is not checked first, so calling this twice for the same level
		/// adds two hints.
		/// </summary>
		public void SetBoardHintReceived(int level)
		{
			PlayerPrefs.SetInt(BoardHintPrefix + level, 1);
			HintsAvailable++;
		}

		public bool GetBoardHintReceived(int level)
		{
			return PlayerPrefs.GetInt(BoardHintPrefix + level, 0) == 1;
		}

		/// <summary>
		/// Applies only when the selected level is exactly one past the last free level and the
		/// player is neither premium nor deprecated. With the free limit at 19, a selection of 20
		/// drops back to 19, while a selection of 21 or 5 stays as it is. It checks the Christmas
		/// selection instead when the Christmas map is active.
		/// </summary>
		public void DecreaseSelectedLevelForNotPremiumUsers()
		{
			if (!IsChristmasMap)
			{
				if (SelectedLevel == LAST_FREE_LEVEL_NUMBER + 1 && !IsPremium && !IsDeprecated)
				{
					SelectedLevel = LAST_FREE_LEVEL_NUMBER;
				}
			}
			else
			{
				if (SelectedChristmasLevel == LAST_FREE_CHRISTMAS_LEVEL_NUMBER + 1 && !IsPremium && !IsDeprecated)
				{
					SelectedChristmasLevel = LAST_FREE_CHRISTMAS_LEVEL_NUMBER;
				}
			}
		}

		/// <summary>
		/// The getter returns the cached value in _gameData rather than reading PlayerPrefs. The
		/// setter updates both, so the cache and the stored key stay equal.
		/// </summary>
		public int LastLevel
		{
			get
			{
				return _gameData.LastUnlockedLevel;
			}
			set
			{
				Debug.Log("Set Last Level: "+value);
				_gameData.LastUnlockedLevel = value;
				PlayerPrefs.SetInt(LastLevelKey, value);
			}
		}

		public int LastChristmasLevel
		{
			get
			{
				return _gameData.LastUnlockedChristmasLevel;
			}
			set
			{
				_gameData.LastUnlockedChristmasLevel = value;
				PlayerPrefs.SetInt(LastChristmasLevelKey, value);
			}
		}

		/// <summary>
		/// The count is read from PlayerPrefs on every access, with 0 when the key is missing.
		/// Every set, including one from SetBoardHintReceived, passes the new total to HintsUpdated
		/// subscribers.
		/// </summary>
		public int HintsAvailable
		{
			get
			{
				return PlayerPrefs.GetInt(HintAvailableKey, 0);
			}
			set
			{
				PlayerPrefs.SetInt(HintAvailableKey, value);

				if (HintsUpdated != null)
				{
					HintsUpdated(value);
				}
			}
		}

		/// <summary>
		/// The getter reads PlayerPrefs, not the field. The setter stores the index and then passes
		/// it to LanguageUpdated.
		/// </summary>
		public int SelectedLanguage
		{
			get
			{
				return PlayerPrefs.GetInt(SelectedLanguageKey, 0);
			}
			set
			{
				_selectedLanguage = value;
				PlayerPrefs.SetInt(SelectedLanguageKey, _selectedLanguage);

				if (LanguageUpdated != null)
				{
					LanguageUpdated(_selectedLanguage);
				}
			}
		}

		public int SelectedResolution
		{
			get
			{
				return PlayerPrefs.GetInt(SelectedResolutionKey, 0);
			}
			set
			{
				PlayerPrefs.SetInt(SelectedResolutionKey, value);
			}
		}

		public bool IsFullScreenEnabled
		{
			get
			{
				return PlayerPrefs.GetInt(IsFullScreenKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsFullScreenKey, value ? 1 : 0);
			}
		}

		public bool GotBonusHint
		{
			get
			{
				return PlayerPrefs.GetInt(GotBonusHintKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(GotBonusHintKey, value ? 1 : 0);
			}
		}

		public bool IsIntroVideoWatched
		{
			get
			{
				return PlayerPrefs.GetInt(IsIntroVideoWatchedKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsIntroVideoWatchedKey, value ? 1 : 0);
			}

		}

		public bool IsChristmasMap
		{
			get
			{
				return PlayerPrefs.GetInt(IsChristmasMapKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsChristmasMapKey, value ? 1 : 0);
			}

		}

		/// <summary>
		/// Music and sound default to 1, so a fresh install starts with both enabled. The other
		/// flags default to off.
		/// </summary>
		public bool IsMusicEnabled
		{
			get
			{
				return PlayerPrefs.GetInt(IsMusicOnKey, 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsMusicOnKey, value ? 1 : 0);
			}
		}

		public bool IsSoundEnabled
		{
			get
			{
				return PlayerPrefs.GetInt(IsSoundOnKey, 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsSoundOnKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// The getter returns the field that Awake loaded and does not reread PlayerPrefs. The
		/// setter writes through to CurrentLevelKey.
		/// </summary>
		public int SelectedLevel
		{
			get
			{
				return _selectedLevel;
			}
			set
			{
				_selectedLevel = value;
				PlayerPrefs.SetInt(CurrentLevelKey, _selectedLevel);
			}
		}

		public int SelectedChristmasLevel
		{
			get
			{
				return _selectedChristmasLevel;
			}
			set
			{
				_selectedChristmasLevel = value;
				PlayerPrefs.SetInt(CurrentChristmasLevelKey, _selectedChristmasLevel);
			}
		}

		/// <summary>
		/// Stored as an int, not a bool. SyncProgress sets it to 1.
		/// </summary>
		public int IsIntroLevelPassed
		{
			get
			{
				return PlayerPrefs.GetInt(IsIntroLevelPassedKey, 0);
			}
			set
			{
				PlayerPrefs.SetInt(IsIntroLevelPassedKey, value);
			}
		}

		/// <summary>
		/// Setters only ever store 0 or 1, so the != 0 checks here and the == 1 checks elsewhere
		/// give the same result.
		/// </summary>
		public bool IsRated
		{
			get
			{
				return PlayerPrefs.GetInt(IsRatedKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(IsRatedKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Setting true also sets AdsRemoved and then notifies PremiumPurchasedListener. Setting
		/// false clears only the premium key, leaves AdsRemoved unchanged and raises no event.
		/// </summary>
		public bool IsPremium
		{
			get
			{
				return PlayerPrefs.GetInt(IsPremiumKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(IsPremiumKey, value ? 1 : 0);

				if (value)
				{
					AdsRemoved = true;

					if (PremiumPurchasedListener != null)
					{
						PremiumPurchasedListener();
					}
				}
			}
		}

		/// <summary>
		/// The listener fires only when the flag is set to true. SyncProgress sets it when remote
		/// progress is past the first level beyond the free range.
		/// </summary>
		public bool IsDeprecated
		{
			get
			{
				return PlayerPrefs.GetInt(IsDeprecatedKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(IsDeprecatedKey, value ? 1 : 0);

				if (value && DeprecatedVersionListener != null)
				{
					DeprecatedVersionListener();
				}
			}
		}

		public bool IsPromoClicked
		{
			get
			{
				return PlayerPrefs.GetInt(IsPromoClickedKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(IsPromoClickedKey, value ? 1 : 0);
			}
		}

		public bool IsRateShown10
		{
			get
			{
				return PlayerPrefs.GetInt(IsRateShown10Key, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsRateShown10Key, value ? 1 : 0);
			}
		}

		public bool IsRateShown20
		{
			get
			{
				return PlayerPrefs.GetInt(IsRateShown20Key, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsRateShown20Key, value ? 1 : 0);
			}
		}

		public bool IsRateShown100
		{
			get
			{
				return PlayerPrefs.GetInt(IsRateShown100Key, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsRateShown100Key, value ? 1 : 0);
			}
		}

		public bool AdsRemoved
		{
			get
			{
				return PlayerPrefs.GetInt(AdsRemovedKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(AdsRemovedKey, value ? 1 : 0);
			}

		}

		public int Session
		{
			get
			{
				return PlayerPrefs.GetInt(SessionKey, 0);
			}
			set
			{
				PlayerPrefs.SetInt(SessionKey, value);
			}
		}

		/// <summary>
		/// Stored in round-trip "o" format, so Parse reads back the same date and time. When the
		/// key is missing, the getter returns 1 January 1970.
		/// </summary>
		public DateTime IncentivizedAdShownTimestamp
		{
			get
			{
				return DateTime.Parse(PlayerPrefs.GetString(IncentivizedAdShownTimestampKey, new DateTime(1970, 1, 1).ToString("o")));
			}
			set
			{
				PlayerPrefs.SetString(IncentivizedAdShownTimestampKey, value.ToString("o"));
			}
		}

		/// <summary>
		/// DontDestroyOnLoad keeps this object alive across scene loads. The backing fields are
		/// filled directly from PlayerPrefs so that loading does not write the values back through
		/// the setters.
		/// </summary>
		void Awake()
		{
			DontDestroyOnLoad(gameObject);

			_selectedLevel = PlayerPrefs.GetInt(CurrentLevelKey, 0);
			_selectedChristmasLevel = PlayerPrefs.GetInt(CurrentChristmasLevelKey, 0);

			Debug.Log("Set Game Data : LastLevel: "+PlayerPrefs.GetInt(LastLevelKey, 0));
			_gameData = new GameDataVO();
			_gameData.LastUnlockedLevel = PlayerPrefs.GetInt(LastLevelKey, 0);
			_gameData.LastUnlockedChristmasLevel = PlayerPrefs.GetInt(LastChristmasLevelKey, 0);

			// Awake starts the free-hint delay at its default, and remote data may replace it
			// later.
			SetDefaultValues();
		}

		/// <summary>
		/// The remote value is in minutes and is turned into seconds, so "15" becomes 900. A
		/// missing key or a value Convert cannot read throws, and the catch resets the delay to 30
		/// minutes, which is 1800 seconds.
		/// </summary>
		public void UpdatePlayFabData(Dictionary<string, string> data)
		{
			try
			{
				SecondsToWaitBeforeFreeHintOffered = Convert.ToInt32(data[PlayFabController.MinutesToWaitBeforeFreeHintOffered]) * 60;
			}
			catch (Exception)
			{
				SetDefaultValues();
			}
		}

		private void SetDefaultValues()
		{
			SecondsToWaitBeforeFreeHintOffered = 30*60;
		}

		public int SecondsToWaitBeforeFreeHintOffered { get; private set; }

		public bool WeakDevice
		{
			get
			{
				return PlayerPrefs.GetInt(WeakDeviceKey, 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt(WeakDeviceKey, value ? 1 : 0);
			}
		}

		public bool IsUndoIntroduced
		{
			get
			{
				return PlayerPrefs.GetInt(IsUndoIntroducedKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsUndoIntroducedKey, value ? 1 : 0);
			}
		}

		public bool IsNotifyPopupShown
		{
			get
			{
				return PlayerPrefs.GetInt(IsNotifyPopupShownKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsNotifyPopupShownKey, value ? 1 : 0);
			}
		}

		public bool IsNotifyEnabled
		{
			get
			{
				return PlayerPrefs.GetInt(IsNotifyEnableKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsNotifyEnableKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// There is no setter. The count only changes through IncrementInterstitialClosed.
		/// </summary>
		public int InterstitialClosed
		{
			get
			{
				return PlayerPrefs.GetInt(InterstitialClosedKey, 0);
			}
		}

		public bool IsChristmasPopupShown
		{
			get
			{
				return PlayerPrefs.GetInt(IsChristmasPopupShownKey, 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt(IsChristmasPopupShownKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Returns true only when the Christmas map is active, the selected Christmas level equals
		/// the trigger level and the popup flag is still 0. In that case it stores the flag before
		/// returning, so every later read returns false. Reading it therefore marks the popup as
		/// shown.
		/// </summary>
		public bool ShowNewMechanics1
		{
			get
			{
				if (IsChristmasMap && SelectedChristmasLevel == NEW_MECHANICS_1_LEVEL &&
				    PlayerPrefs.GetInt(ShowMechanics1PopupKey, 0) == 0)
				{
					ShowNewMechanics1 = true;
					return true;
				}
				return false;
			}
			set
			{
				PlayerPrefs.SetInt(ShowMechanics1PopupKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Works the same way as ShowNewMechanics1, but uses its own flag key and the
		/// NEW_MECHANICS_2_LEVEL trigger.
		/// </summary>
		public bool ShowNewMechanics2
		{
			get
			{
				if (IsChristmasMap && SelectedChristmasLevel == NEW_MECHANICS_2_LEVEL  &&
				    PlayerPrefs.GetInt(ShowMechanics2PopupKey, 0) == 0)
				{
					ShowNewMechanics2 = true;
					return true;
				}
				return false;
			}
			set
			{
				PlayerPrefs.SetInt(ShowMechanics2PopupKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Reads, increments and stores the counter, then passes the new total to subscribers, for
		/// example 3 after the third call on a fresh install.
		/// </summary>
		public void IncrementInterstitialClosed()
		{
			int newValue = PlayerPrefs.GetInt(InterstitialClosedKey, 0) + 1; 
			PlayerPrefs.SetInt(InterstitialClosedKey, newValue);

			if (InterstitialClosedListener != null)
			{
				InterstitialClosedListener(newValue);
			}
		}

		public void IncrementLevelFailure()
		{
			int newValue = PlayerPrefs.GetInt(LevelFailedKey, 0) + 1; 
			PlayerPrefs.SetInt(LevelFailedKey, newValue);

			if (LevelFailedListener != null)
			{
				LevelFailedListener(newValue);
			}
		}

		/// <summary>
		/// Each subscription is first removed and then added, so calling this again does not
		/// register a handler twice. It also sets _nativesController, which SyncProgress and
		/// SaveOnTheCloud need.
		/// </summary>
		public void InitCloud()
		{
			Debug.Log("InitCloud");
			_nativesController = FindObjectOfType<NativesController>();

			_nativesController.GooglePlaySaveController.GameSaveLoadedAction         -= GameSaveLoadedListener;
			_nativesController.GooglePlaySaveController.GameSaveConflictLoadedAction -= GameSaveConflictLoadedListener;

			_nativesController.GooglePlaySaveController.GameSaveLoadedAction         += GameSaveLoadedListener;
			_nativesController.GooglePlaySaveController.GameSaveConflictLoadedAction += GameSaveConflictLoadedListener;
			_nativesController.ICloudSaveController.GameSaveLoadedAction -= ICloudGameSaveLoadedListener;
			_nativesController.ICloudSaveController.GameSaveConflictLoadedAction -= ICloudGameSaveConflictLoadedListener;
			_nativesController.ICloudSaveController.GameSaveLoadedAction += ICloudGameSaveLoadedListener;
			_nativesController.ICloudSaveController.GameSaveConflictLoadedAction += ICloudGameSaveConflictLoadedListener;
		}

		void SteamStatsReceivedListener()
		{
			_steamController.StatsReceivedListener -= SteamStatsReceivedListener;
		}

		/// <summary>
		/// Each of the four cloud handlers removes itself before merging. As a result, each one
		/// handles at most one event per InitCloud call.
		/// </summary>
		private void GameSaveLoadedListener(GameDataVO gameData)
		{
			_nativesController.GooglePlaySaveController.GameSaveLoadedAction -= GameSaveLoadedListener;
			SyncProgress(gameData);
		}

		private void GameSaveConflictLoadedListener(GameDataVO gameData)
		{
			_nativesController.GooglePlaySaveController.GameSaveConflictLoadedAction -= GameSaveConflictLoadedListener;
			SyncProgress(gameData);
		}

		private void ICloudGameSaveLoadedListener(GameDataVO gameData)
		{
			_nativesController.ICloudSaveController.GameSaveLoadedAction -= ICloudGameSaveLoadedListener;
			SyncProgress(gameData);
		}

		private void ICloudGameSaveConflictLoadedListener(GameDataVO gameData)
		{
			_nativesController.ICloudSaveController.GameSaveConflictLoadedAction -= ICloudGameSaveConflictLoadedListener;
			SyncProgress(gameData);
		}

		/// <summary>
		/// Remote progress is applied only when it is higher than local, so syncing never lowers a
		/// level. The first Debug line reads _gameData, so that field must already be set by Awake.
		/// </summary>
		public void SyncProgress(GameDataVO gameData)
		{
			Debug.Log("SyncProgress : Remote Data: "+ gameData.LastUnlockedLevel);
			Debug.Log("SyncProgress : Local Data: "+ _gameData.LastUnlockedLevel);

			if(gameData.LastUnlockedLevel > _gameData.LastUnlockedLevel)
			{
				// The LastLevel setter stores the level in _gameData and in PlayerPrefs.
				LastLevel = gameData.LastUnlockedLevel;

				// LastLevel was just set, so this tests the remote level. For a non-premium,
				// non-deprecated player with the free limit at 19, a remote 20 selects 19, and a
				// remote 30 marks the version as deprecated and selects 30. A remote 10 matches no
				// branch and keeps the old selection.
				if (_gameData.LastUnlockedLevel > 0)
				{
					IsIntroLevelPassed = 1;

					if (IsDeprecated)
					{
						// The SelectedLevel setter stores CurrentLevelKey in PlayerPrefs too.
						SelectedLevel = _gameData.LastUnlockedLevel;
					}
					else if (IsPremium)
					{
						SelectedLevel = _gameData.LastUnlockedLevel;
					}
					else if(_gameData.LastUnlockedLevel == LAST_FREE_LEVEL_NUMBER + 1)
					{
						SelectedLevel = LAST_FREE_LEVEL_NUMBER;
					}
					else if(_gameData.LastUnlockedLevel > LAST_FREE_LEVEL_NUMBER + 1)
					{
						IsDeprecated = true;
						SelectedLevel = _gameData.LastUnlockedLevel;

					}

					// This tests the selection after the branches above, which may be the older
					// local value. For example, a premium player with a remote 120 ends with both
					// the last and the selected level at 99.
					if (_selectedLevel > 99)
					{
						LastLevel = 99;
						SelectedLevel = 99;
					}
				}

				Debug.Log("SyncProgress : Christmas: "+ _gameData.LastUnlockedLevel);
				Debug.Log("SyncProgress : Christmas: "+ _gameData.LastUnlockedChristmasLevel);
			}

			// Handled on its own, so a higher Christmas level is merged even when normal progress
			// did not change. The selection moves to the newly unlocked level.
			if (gameData.LastUnlockedChristmasLevel > _gameData.LastUnlockedChristmasLevel)
			{
				// The setters store both levels in PlayerPrefs as well.
				SelectedChristmasLevel = gameData.LastUnlockedChristmasLevel;
				LastChristmasLevel = gameData.LastUnlockedChristmasLevel;
			}

			// Marking the sync done before saving lets this first save go through. It then uploads
			// the merged data to both services.
			_isSynced = true;
			SaveOnTheCloud();
		}

		/// <summary>
		/// Requires InitCloud to have run, because both save calls go through _nativesController.
		/// Each call sends the same cached _gameData object to Google Play and iCloud.
		/// </summary>
		public void SaveOnTheCloud()
		{
			if (!_isSynced)
			{
				return;
			}

			_nativesController.GooglePlaySaveController.CreateNewSnapshot(_gameData);
			_nativesController.ICloudSaveController.Save(_gameData);
		}

		/// <summary>
		/// Each delegate that takes an int receives the new value that was just stored: the hint
		/// total, the language index or the counter total.
		/// </summary>
		public delegate void HintsUpdatedAction(int amount);
		public delegate void LanguageUpdatedAction(int index);
		public delegate void PremiumPurchasedAction();
		public delegate void DeprecatedVersionAction();
		public delegate void InterstitialClosedAction(int amount);
		public delegate void LevelFailedAction(int amount);

	}
}
