using UnityEngine;

/// <summary>
/// Turns the input into swipes and the back key. A drag of the mouse (a touch on a phone) longer
/// than MIN_SWIPE_LENGTH pixels is a swipe along its longer axis; Escape is the back key.
/// </summary>
public class GesturesController : MonoBehaviour
{
    public delegate void SwipeAction(SwipeDirection direction);

    public delegate void BackButtonAction();

    public static event SwipeAction SwipeListener;

    public static event BackButtonAction BackButtonListener;

    private const float MIN_SWIPE_LENGTH = 20f;

    private Vector3 _pressPosition;

    private bool _isPressed;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && BackButtonListener != null)
        {
            BackButtonListener();
        }

        if (Input.GetMouseButtonDown(0))
        {
            _pressPosition = Input.mousePosition;
            _isPressed = true;
        }

        if (_isPressed && Input.GetMouseButtonUp(0))
        {
            _isPressed = false;
            Vector3 drag = Input.mousePosition - _pressPosition;
            if (drag.magnitude >= MIN_SWIPE_LENGTH && SwipeListener != null)
            {
                SwipeListener(GetDirection(drag));
            }
        }
    }

    private SwipeDirection GetDirection(Vector3 drag)
    {
        if (Mathf.Abs(drag.x) > Mathf.Abs(drag.y))
        {
            return drag.x > 0 ? SwipeDirection.Right : SwipeDirection.Left;
        }
        return drag.y > 0 ? SwipeDirection.Up : SwipeDirection.Down;
    }
}
