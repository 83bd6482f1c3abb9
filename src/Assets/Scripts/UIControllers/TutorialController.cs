using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// The tutorial's swipe prompt: Activate shows which way to swipe, Stop hides it.
    /// </summary>
    public class TutorialController : MonoBehaviour, ITutorial
    {
        public Text PromptText;

        public void Activate(SwipeDirection direction)
        {
            PromptText.text = "Swipe " + direction;
            PromptText.gameObject.SetActive(true);
        }

        public void Stop()
        {
            PromptText.gameObject.SetActive(false);
        }

        public void Destroy()
        {
            Object.Destroy(gameObject);
        }
    }
}
