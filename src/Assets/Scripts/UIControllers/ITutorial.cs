/*
 * Contract for a tutorial that can be stopped, activated for a swipe direction, and destroyed.
 */
namespace Assets.Scripts.UIControllers
{
    public interface ITutorial
    {
        void Stop();

        void Activate(SwipeDirection direction);

        void Destroy();
    }
}
