/*
 * Shows a cross-promotion button that stays hidden for good once UserData records a promo click.
 * Otherwise it animates in after start and disappears when PopupManager raises its cross-promo
 * event.
 */
using Assets.Scripts;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CrossPromoController : MonoBehaviour
{
    private PopupManager _popupManager;
    private AnalyticsController _analyticsController;

    public RectTransform buttonTransform;
    public Image promoImage;
    public Image promoOverlayImage;

    private void Awake()
    {
        this._popupManager = Object.FindObjectOfType<PopupManager>();
        this._analyticsController = Object.FindObjectOfType<AnalyticsController>();
        if (Object.FindObjectOfType<UserData>().IsPromoClicked)
        {
            base.gameObject.SetActive(false);
            return;
        }

    }

    private void Start()
    {
        float duration = 1f;
        // After a 2 s delay the button slides to anchored Y 0 over 1 s, while the image fades in
        // and its overlay fades out over 1.2 s.
        this.buttonTransform.DOAnchorPosY(0f, duration, false).SetEase(Ease.OutCubic).SetDelay(duration * 2f);
        this.promoImage.DOFade(1f, duration * 1.2f).SetDelay(duration * 2f);
        this.promoOverlayImage.DOFade(0f, duration * 1.2f).SetDelay(duration * 2f);
    }

    private void OnEnable()
    {
        // Paired with OnDisable so the handler is removed whenever the button is hidden.
        this._popupManager.CrossPromoListener += RemoveCrossPromoSticker;
    }

    private void OnDisable()
    {
        this._popupManager.CrossPromoListener -= RemoveCrossPromoSticker;
    }

    public void ShowCrossPromoPopup()
    {
        _analyticsController.SendCrossPromoClickedEvent();
        _popupManager.ShowCrossPromo();
    }
	
	public void RemoveCrossPromoSticker()
	{
		base.gameObject.SetActive(false);		
	}
}
