using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// The desktop build's tutorial; the game only keeps a field of this type.
    /// </summary>
    public class TutorialStandaloneController : MonoBehaviour
    {
    }
}
