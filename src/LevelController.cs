using Assets.Scripts;
using Assets.Scripts.Game.VO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Hands out the level being played: the tutorial until it is passed, else the selected level of
/// the Christmas pack or of the main pack. Each pack is one JSON array of LevelVO under
/// Resources/Levels.
/// </summary>
public class LevelController : MonoBehaviour
{
    private UserData _userData;

    private JArray _tutorial;

    private JArray _mainLevels;

    private JArray _christmasLevels;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _userData = FindObjectOfType<UserData>();
        _tutorial = LoadPack("Levels/tutorial");
        _mainLevels = LoadPack("Levels/main");
        _christmasLevels = LoadPack("Levels/christmas");
    }

    /// <summary>
    /// Each call deserializes a fresh LevelVO, because the board changes the tiles it is given.
    /// </summary>
    public LevelVO GetCurrentLevel()
    {
        return GetCurrentPack()[GetCurrentIndex()].ToObject<LevelVO>();
    }

    public string GetLevelTitle()
    {
        return GetCurrentLevel().Title;
    }

    public bool IsLastLevel
    {
        get { return GetCurrentIndex() == GetCurrentPack().Count - 1; }
    }

    public int TotalLevels
    {
        get { return _mainLevels.Count; }
    }

    private JArray GetCurrentPack()
    {
        if (_userData.IsIntroLevelPassed == 0)
        {
            return _tutorial;
        }
        return _userData.IsChristmasMap ? _christmasLevels : _mainLevels;
    }

    private int GetCurrentIndex()
    {
        if (_userData.IsIntroLevelPassed == 0)
        {
            return 0;
        }
        return _userData.IsChristmasMap ? _userData.SelectedChristmasLevel : _userData.SelectedLevel;
    }

    private static JArray LoadPack(string path)
    {
        return JArray.Parse(Resources.Load<TextAsset>(path).text);
    }
}
