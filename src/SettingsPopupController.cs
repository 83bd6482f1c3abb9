/*
 * Keeps the settings popup's state. Each time the popup is enabled, it reloads the music and sound
 * toggles and the language index from UserData. The language button cycles through the
 * localization manager's languages. Apply and Close only raise events, and the owner reads
 * IsMusicEnabled, IsSoundEnabled and CurrentLanguage; nothing is saved here.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings popup: shows the stored music, sound and language when opened; the caller reads the
/// choices when ApplyListener is raised.
/// </summary>
public class SettingsPopupController : MonoBehaviour
{
    public delegate void ApplyAction();

    public delegate void CloseAction();

    public event ApplyAction ApplyListener;

    public event CloseAction CloseListener;

    public Toggle MusicToggle;

    public Toggle SoundToggle;

    public Text LanguageText;

    private UserData _userData;

    private int _currentLanguage;

    public bool IsMusicEnabled
    {
        get { return MusicToggle.isOn; }
    }

    public bool IsSoundEnabled
    {
        get { return SoundToggle.isOn; }
    }

    /// <summary>
    /// Index into I2.Loc.LocalizationManager.GetAllLanguages().
    /// </summary>
    public int CurrentLanguage
    {
        get { return _currentLanguage; }
    }

    private void Awake()
    {
        // Looked up once. If no UserData exists, OnEnable throws NullReferenceException.
        _userData = FindObjectOfType<UserData>();
    }

    private void OnEnable()
    {
        MusicToggle.isOn = _userData.IsMusicEnabled;
        SoundToggle.isOn = _userData.IsSoundEnabled;
        // Because OnEnable reloads the stored values, changes that were not applied are lost when
        // the popup is reopened.
        _currentLanguage = _userData.SelectedLanguage;
        ShowLanguage();
    }

    public void NextLanguageButtonListener()
    {
        // Wraps around: with three languages, index 2 moves to 0.
        _currentLanguage = (_currentLanguage + 1) % I2.Loc.LocalizationManager.GetAllLanguages().Count;
        ShowLanguage();
    }

    private void ShowLanguage()
    {
        LanguageText.text = I2.Loc.LocalizationManager.GetAllLanguages()[_currentLanguage];
    }

    public void ApplyButtonListener()
    {
        // With no subscriber, Apply does nothing.
        if (ApplyListener != null)
        {
            ApplyListener();
        }
    }

    public void CloseButtonListener()
    {
        if (CloseListener != null)
        {
            CloseListener();
        }
    }
}
