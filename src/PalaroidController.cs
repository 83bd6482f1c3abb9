/*
 * Shows a panel by growing it from its current scale to full size while spinning it three full
 * turns, and when that ends pops in the share and next buttons. Reset sets the panel and both
 * buttons back to zero scale and no rotation, so Spin can play from that state again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PalaroidController : MonoBehaviour
{
    private RectTransform _rect;
    public Button ShareButton;
    public Button NextButton;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    public void Spin()
    {
        gameObject.SetActive(true);
        const float duration = 1.1f;
        _rect.DOScale(1, duration).SetEase(Ease.Linear).OnComplete(TweenButtons);
        // 1080 degrees is three turns; FastBeyond360 keeps the full rotation instead of treating
        // 1080 as 0.
        _rect.DOLocalRotate(new Vector3(0, 0, 1080), duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);
    }

    public void TweenButtons()
    {
        const float duration = 0.5f;
        ShareButton.transform.DOScale(1.0f, duration).SetEase(Ease.OutBack);
        // A 0.1 s delay staggers the second button behind the first.
        NextButton.transform.DOScale(1.0f, duration).SetEase(Ease.OutBack).SetDelay(0.1f);
    }

    public void Reset()
    {
        _rect.localScale = Vector3.zero;
        _rect.localRotation = Quaternion.identity;
        ShareButton.transform.localScale = Vector3.zero;
        NextButton.transform.localScale = Vector3.zero;
    }
}
