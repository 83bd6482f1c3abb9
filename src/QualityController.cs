/*
 * Raises the quality level at start on devices with 2D-array and 3D texture support that are not
 * flagged weak, and caps the frame rate at 30. While above level 0 it tracks a smoothed frame
 * time; after enough slow frames it drops to level 0 and sets WeakDevice, which Start checks.
 */
using Assets.Scripts;
using Assets.Scripts.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QualityController : MonoBehaviour
{
    /// <summary>
    /// Counts slow frames in total, not in a row: the count is reset only in Start.
    /// </summary>
    private const int LowFpsThreshold = 1000;
    private float _deltaTime;
    private int _lowFpsCount;
    private UserData _userData;
    
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _userData = FindObjectOfType<UserData>();
    }

    private void Start()
    {
        _lowFpsCount = 0;
        if (SystemInfo.supports2DArrayTextures && SystemInfo.supports3DTextures && !_userData.WeakDevice)
        {
            QualitySettings.SetQualityLevel(1, true);
        }
        Application.targetFrameRate = 30;
    }

    private void Update()
    {
        // Once at level 0, measuring stops.
        if (QualitySettings.GetQualityLevel() == 0) return;

        // Moving average with weight 0.1. A frame rate under 20 means a smoothed frame time over
        // 0.05 s, so 1000 slow frames take at least 50 s.
        _deltaTime += (Time.deltaTime - _deltaTime)*0.1f;
        var fps = 1.0f/_deltaTime;
        if (fps < 20.0f)
        {
            _lowFpsCount++;
            if (_lowFpsCount >= LowFpsThreshold)
            {
                QualitySettings.SetQualityLevel(0, true);
                _userData.WeakDevice = true;
            }
        }

    }
}
