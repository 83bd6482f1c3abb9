using UnityEngine;

/// <summary>
/// Spins a rolling colour ball between Rotate and Stop.
/// </summary>
public class RotateController : MonoBehaviour
{
    private const float DegreesPerSecond = 360f;

    private bool _isRotating;

    public void Rotate()
    {
        _isRotating = true;
    }

    public void Stop()
    {
        _isRotating = false;
    }

    void Update()
    {
        if (_isRotating)
        {
            transform.rotation = transform.rotation * Quaternion.Euler(DegreesPerSecond * Time.deltaTime, 0f, 0f);
        }
    }
}
