/*
 * Runs the intro menu scene. Awake finds the shared popup, level, user-data, store and audio
 * objects, sets up the premium buttons and wires the mute toggles. Start then starts the music,
 * may show the seasonal popup, and subscribes to user-data and back-button events. Play reverses
 * the menu tweens, shows a loading title and animates the main tile, and the end of that tween
 * calls ChangeScene to load the game. Both ChangeScene and ChristmasPackListener remove the
 * handlers added in Start before they load a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections;
using Assets.Scripts;

using SA.Common.Models;
using SA.Common.Pattern;
using Assets.Scripts.Utils;
using DG.Tweening;

public class IntroController : MonoBehaviour 
{
	/// <summary>
	/// A toggle's state is the inverse of its setting: on means muted. Awake sets isOn to the
	/// negation of the stored flag, and the change handlers store the negation back.
	/// </summary>
	public Toggle MusicToggleAndroid;
	public Toggle SoundToggleAndroid;

	public Toggle MusicToggleIOS;
	public Toggle SoundToggleIOS;

	public GameObject MainTile;

	public Button PlayButton;

	public IntroPlayerController Player;

	/// <summary>
	/// Awake assigns this panel to _buttonsPanel, whose child tweens Play reverses.
	/// </summary>
	public GameObject ButtonsAndroid;
	public Button PremiumButton;
	public Button RemoveAdsButton;

	public GameObject ButtonsIos;

	public GameObject ButtonsSteam;

	private PopupManager _popupManager;
	private AudioSource _audioSource;

	private LevelController _levelController;

	private UserData _userData;
	private StoreController _storeController;

	private GameObject _buttonsPanel;

	public GameObject Blocker;

	public AudioClip MovementSound;
	public AudioClip TileSound;

	[SerializeField]
	private SettingsPopupController _settingsPopup;

	/// <summary>
	/// Lookups run in Awake so they exist before Start and before any button handler.
	/// UpdatePremiumButton reads _userData, so it must follow the lookups.
	/// </summary>
	private void Awake(){
		_popupManager = FindObjectOfType<PopupManager> ();
		_levelController = FindObjectOfType<LevelController> ();
		_userData = FindObjectOfType<UserData> ();
		_storeController = FindObjectOfType<StoreController>();
        _audioSource = FindObjectOfType<AudioSourceController>().GetComponent<AudioSource>();
        UpdatePremiumButton ();
		
		_buttonsPanel = ButtonsAndroid;
		
		// For example, stored music enabled true leaves the music toggle off.
		MusicToggleAndroid.isOn = !_userData.IsMusicEnabled;
		SoundToggleAndroid.isOn = !_userData.IsSoundEnabled;
		
		MusicToggleAndroid.onValueChanged.AddListener(MusicToggleChange);
		SoundToggleAndroid.onValueChanged.AddListener(SoundToggleChange);

        _buttonsPanel.SetActive(true);

    }

	private void Start(){

        // Music starts only when the source is not already playing, so a source that is already
        // playing is not restarted.
        if (!_audioSource.isPlaying && _userData.IsMusicEnabled)
        {
            _audioSource.Play();
        }

        _userData.DecreaseSelectedLevelForNotPremiumUsers ();

		_popupManager.StopLoadingScene ();

		// The seasonal popup appears once, and only for users past CHRISTMAS_POPUP_LEVEL. Its
		// shown flag is set at once, before the popup is displayed.
		if (!_userData.IsChristmasPopupShown && _userData.LastLevel > UserData.CHRISTMAS_POPUP_LEVEL) {
			_popupManager.ShowLoadingScene("Christmas Pack", 0.0f);
			_userData.IsChristmasPopupShown = true;
			_popupManager.ShowChristmasPopup();
			_popupManager.ChristmasPackListener += ChristmasPackListener;

		}

		_userData.PremiumPurchasedListener += PremiumPurchasedListener;
		_userData.DeprecatedVersionListener += DeprecatedVersionListener;

		// These handlers are removed when the scene is left, in ChangeScene and ChristmasPackListener.
		GesturesController.BackButtonListener += QuitApplication;
	}


	/// <summary>
	/// Raised by the popup manager's pack event. It removes the three handlers added in Start, then
	/// sets IsChristmasMap so PlayButtonListener later numbers levels from SelectedChristmasLevel.
	/// </summary>
	public void ChristmasPackListener(){
		GesturesController.BackButtonListener -= QuitApplication;
		_userData.PremiumPurchasedListener -= PremiumPurchasedListener;
		_userData.DeprecatedVersionListener -= DeprecatedVersionListener;
		_userData.IsChristmasMap = true;
		SceneManager.LoadScene ("ChristmasMapScene");
	}

	IEnumerator GoToChristmasPack(){
		yield return new WaitForSeconds (1.5f);
		SceneManager.LoadScene ("ChristmasMapScene");
	}

	public void SettingsButtonListener(){
		_popupManager.ShowPopup (_settingsPopup.gameObject);
		// Removed first, so repeated openings keep one handler each.
		_settingsPopup.ApplyListener -= SettingsApplyListener;
		_settingsPopup.CloseListener -= CloseSettingsPopup;
		_settingsPopup.ApplyListener += SettingsApplyListener;
		_settingsPopup.CloseListener += CloseSettingsPopup;
	}

	/// <summary>
	/// Copies the popup's choices to user data. CurrentLanguage is an index into GetAllLanguages,
	/// and the name at that index becomes the active localization language. Music is started or
	/// stopped to match before the popup closes.
	/// </summary>
	private void SettingsApplyListener(){

		_userData.IsMusicEnabled = _settingsPopup.IsMusicEnabled;
		_userData.IsSoundEnabled = _settingsPopup.IsSoundEnabled;
		_userData.SelectedLanguage = _settingsPopup.CurrentLanguage;

		string selectedLanguageName = I2.Loc.LocalizationManager.GetAllLanguages () [_settingsPopup.CurrentLanguage];
		I2.Loc.LocalizationManager.CurrentLanguage = selectedLanguageName;

		if (_userData.IsMusicEnabled) {
            _audioSource.Play ();
		} else {
            _audioSource.Stop ();
		}

		_popupManager.RemoveCurrentPopup ();
	}

	private void CloseSettingsPopup(){
		_popupManager.RemoveCurrentPopup ();
	}

	/// <summary>
	/// Does nothing for premium users.
	/// </summary>
	public void BuyPremiumButtonListener(){
		if (!_userData.IsPremium) {
			_popupManager.ShowPremiumPopup ();
			_popupManager.BuyPremiumListener += BuyPremium;
		}
	}

	private void BuyPremium(){
		_storeController.BuyPremium (true);
	}

	public void PremiumPurchasedListener(){
		_userData.SelectedLevel = _userData.LastLevel;
		_popupManager.RemoveCurrentPopup ();
	}

	/// <summary>
	/// Turns off the first persistent onClick handler set on the button, swaps in the remove-ads
	/// sprite and adds the remove-ads purchase handler, so the premium button now sells ad removal.
	/// </summary>
	public void DeprecatedVersionListener(){
		PremiumButton.onClick.SetPersistentListenerState (0, UnityEventCallState.Off);
		PremiumButton.GetComponent<Image> ().sprite = RemoveAdsButton.GetComponent<Image> ().sprite;
		PremiumButton.onClick.AddListener (BuyRemoveAdsButtonListener);
	}

	/// <summary>
	/// Deprecated users see only the remove-ads button; all others see only the premium button.
	/// </summary>
	private void UpdatePremiumButton(){
		if ( _userData.IsDeprecated) {
			PremiumButton.gameObject.SetActive (false);
			RemoveAdsButton.gameObject.SetActive (true);
		} else {
			RemoveAdsButton.gameObject.SetActive (false);
			PremiumButton.gameObject.SetActive (true);
		}
	}

	public void PlayButtonListener(){

		TweenController[] tweenControllers = _buttonsPanel.GetComponentsInChildren<TweenController> ();

		foreach (TweenController tween in tweenControllers) {
			tween.ReverseTween ();
		}

        if (_userData.IsSoundEnabled)
        {
            _audioSource.PlayOneShot(MovementSound);
        }

        Blocker.SetActive (true);

		Player.GetUp ();

		// A free, non-deprecated user whose last level is one past LAST_FREE_LEVEL_NUMBER is sent
		// back to it. For example, with 9 and LastLevel 10, SelectedLevel becomes 9.
		if (!_userData.IsPremium && _userData.LastLevel == UserData.LAST_FREE_LEVEL_NUMBER + 1 && !_userData.IsDeprecated) {
			_userData.SelectedLevel = UserData.LAST_FREE_LEVEL_NUMBER;
		}

		// A null level title becomes empty, so the concatenation below adds nothing.
		string levelTitle = string.Empty;
		if (_levelController.GetLevelTitle () != null) {
			levelTitle = _levelController.GetLevelTitle ();
		}

		string sceneTitle = string.Empty;

		// Levels are zero-based and shown plus one, so SelectedLevel 4 reads as the "level" term,
		// then 5, then the title. The tutorial term is used while IsIntroLevelPassed is not 1.
		if (_userData.IsChristmasMap) {
			sceneTitle = I2.Loc.LocalizationManager.GetTermTranslation ("level") + " " + (_userData.SelectedChristmasLevel + 1) + levelTitle;
		}else if(_userData.IsIntroLevelPassed == 1){
			sceneTitle = I2.Loc.LocalizationManager.GetTermTranslation ("level") + " " + (_userData.SelectedLevel + 1) + levelTitle;
		}else{
			sceneTitle = I2.Loc.LocalizationManager.GetTermTranslation ("tutorial");
		}

		_popupManager.ShowLoadingScene (sceneTitle, 2.7f);

		// The tile waits 2.1 s and then rises to local y 5 over 1.3 s, so the scene changes about
		// 3.4 s after the press. The tile sound plays when the movement begins.
		MainTile.transform.DOLocalMoveY (5, 1.3f).SetEase(Ease.InBack).SetDelay(2.1f).OnComplete (ChangeScene).OnStart(PlayTileSound);

	}

	public void RateButtonListener(){
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.app");
	}

	public void AchievmentButtonListener(){

		// Without a Google Play connection, a dialog is shown instead of the achievements UI.
		if (!GooglePlayConnection.Instance.IsConnected) {
			AndroidDialog.Create ("Google Play Services", "Player Not Signed In", "Ok", string.Empty);
		} else {
			GooglePlayManager.Instance.ShowAchievementsUI ();
		}

	}

	public void BuyRemoveAdsButtonListener(){
		if (!_userData.AdsRemoved) {
			_storeController.BuyRemoveAdsProduct (true);
		}
	}

	public void RestorePurchasesButtonListener(){
		_storeController.RestorePurchases ();
	}

	/// <summary>
	/// Unsubscribing before the load keeps the static back-button event from holding this
	/// controller after the scene is gone.
	/// </summary>
	public void ChangeScene(){

		GesturesController.BackButtonListener -= QuitApplication;
		_userData.PremiumPurchasedListener -= PremiumPurchasedListener;
		_userData.DeprecatedVersionListener -= DeprecatedVersionListener;

		SceneManager.LoadScene ("GameScene");
	
	}

	/// <summary>
	/// enable is the toggle's muted state: true stores music as disabled and stops playback.
	/// </summary>
	public void MusicToggleChange(bool enable){
		_userData.IsMusicEnabled = !enable;		
		if (!enable) {
			_audioSource.Play ();
		} else {
			_audioSource.Stop ();
		}
	}

	public void SoundToggleChange(bool enable){
		_userData.IsSoundEnabled = !enable;
	}

	/// <summary>
	/// The back button first closes the top popup if one is shown. The app quits only when no popup
	/// is open.
	/// </summary>
	public void QuitApplication(){

		if (_popupManager.IsPopupShown ()) {
			_popupManager.RemoveCurrentPopup ();
			return;
		}

		Application.Quit ();	
	}

	public void PlayTileSound(){
        if (_userData.IsSoundEnabled) { 
		    _audioSource.PlayOneShot (TileSound);
         }
	}

}
