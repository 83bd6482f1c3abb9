using UnityEngine;

/// <summary>
/// A glow behind a button that points the player at it: shown and pulsing while animated.
/// </summary>
public class GlowController : MonoBehaviour
{
    private const float PulseSpeed = 2f;
    private const float PulseSize = 0.1f;

    public void StartAnimation()
    {
        gameObject.SetActive(true);
    }

    public void StopAnimation()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        float scale = 1f + PulseSize * Mathf.PingPong(Time.time * PulseSpeed, 1f);
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}
