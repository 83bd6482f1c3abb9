// Stand-in for the MediaPlayerCtrl video player component, written from its callers: once a file
// name is set it "plays" it for PlayTime seconds of frame time, then calls OnEnd once.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();

    public string m_strFileName;
    public VideoEnd OnEnd;

    // Simulated length of every video, in seconds.
    private const float PlayTime = 3f;

    private string _playing;
    private float _elapsed;
    private bool _ended;

    private void Update()
    {
        if (string.IsNullOrEmpty(m_strFileName))
        {
            return;
        }
        if (m_strFileName != _playing)
        {
            _playing = m_strFileName;
            _elapsed = 0f;
            _ended = false;
            Debug.Log("Video: playing " + _playing);
        }
        if (_ended)
        {
            return;
        }
        _elapsed += Time.deltaTime;
        if (_elapsed >= PlayTime && OnEnd != null)
        {
            _ended = true;
            OnEnd();
        }
    }
}
