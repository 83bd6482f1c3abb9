using DG.Tweening;
using UnityEngine;

/// <summary>
/// The robot lying on the intro's main tile; GetUp stands it upright.
/// </summary>
public class IntroPlayerController : MonoBehaviour
{
    public void GetUp()
    {
        transform.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack);
    }
}
