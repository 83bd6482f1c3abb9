/// <summary>
/// The four swipe directions, with None as a fifth value.
/// </summary>
public enum SwipeDirection
{
    Left,
    Right,
    Up,
    Down,
    None
}
