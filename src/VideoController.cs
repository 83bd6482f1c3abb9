/*
 * Plays the intro video, or the outro once after the game has been passed, then initialises
 * natives and loads the intro scene when playback ends.
 */
using Assets.Scripts;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VideoController : MonoBehaviour {

    [SerializeField]
    public MediaPlayerCtrl _mediaPlayerCtrl;

    void Awake()
    {
        FindObjectOfType<PopupManager>().StopLoadingScene();
    }

	void Start ()
	{
	    if (FindObjectOfType<UserData>().IsGamePassed)
	    {
	        // The flag is cleared right away, so the outro plays only once.
	        FindObjectOfType<UserData>().IsGamePassed = false;
            _mediaPlayerCtrl.m_strFileName = "outroVideo.mp4";
	    }
	    else
	    {
            _mediaPlayerCtrl.m_strFileName = "introVideo.mp4";
        }
        // Both videos finish in the same handler.
        _mediaPlayerCtrl.OnEnd = OnIntroMovieEnd;
    }

    void OnIntroMovieEnd()
    {
        FindObjectOfType<NativesController>().Init();
        SceneManager.LoadSceneAsync("IntroScene");
    }
}
