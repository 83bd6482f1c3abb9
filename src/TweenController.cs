/*
 * Slides a UI element by Distance along one local axis when it starts, with an OutBack ease after
 * Delay, and can slide it back with ReverseTween.
 */
using DG.Tweening;
using UnityEngine;

public class TweenController : MonoBehaviour {

	public float Distance;
	public float Duration;
	public float Delay;
	/// <summary>
	/// Axis must be "x" or "y"; any other value starts no tween in either method.
	/// </summary>
	public string Axis;
	private Tweener _tweener;

	private void Start()
	{
		RectTransform rectT = GetComponent<RectTransform>();
		switch (Axis)
		{
			case "x":
				_tweener = rectT.DOLocalMoveX(rectT.localPosition.x + Distance, Duration).SetEase(Ease.OutBack).SetDelay(Delay);
				break;
			case "y":
				_tweener = rectT.DOLocalMoveY(rectT.localPosition.y + Distance, Duration).SetEase(Ease.OutBack).SetDelay(Delay);
				break;
		}
	}

	public void ReverseTween()
	{
		// Negating Distance makes each call undo the previous move, so repeated calls alternate
		// direction.
		Distance *= -1;
		const float duration = 0.5f;
		RectTransform rectT = GetComponent<RectTransform>();
		// An entry tween still delayed or running is completed first, so the way back starts
		// from where it ends.
		rectT.DOKill(true);
		switch (Axis)
		{
			case "x":
				// The return trip uses a fixed half-second InBack ease but keeps the entry Delay.
				_tweener = rectT.DOLocalMoveX(rectT.localPosition.x + Distance, duration).SetEase(Ease.InBack).SetDelay(Delay);
				break;
			case "y":
				_tweener = rectT.DOLocalMoveY(rectT.localPosition.y + Distance, duration).SetEase(Ease.InBack).SetDelay(Delay);
				break;
		}
	}
}
