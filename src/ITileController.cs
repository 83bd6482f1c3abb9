using Assets.Scripts.Game.VO;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Operations a board tile exposes: activation state, teleport colour, tweening its height with a
/// completion callback, button handling, and access to its colour picker and colour ball.
/// </summary>
public interface ITileController
{
    bool IsActive();
    void SetTeleportColor(int teleportColor);
    void Execute();
    void TweenTile(float tweenY, float tweenDuration, float delay, System.Action onCompleteAction, Ease easeType);

    void Deactivate();
    void Activate(System.Action callback);
    void ResetTile();

    void PressButton();

    GameObject GetColorPicker();

    ColorBallVO GetColorBall();
    
    void SetAsNormalTile();
    void ResetButton();
}
