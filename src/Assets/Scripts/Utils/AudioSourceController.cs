using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Kept holder of the menu music's AudioSource; a copy built by a later scene removes itself.
    /// </summary>
    public class AudioSourceController : MonoBehaviour
    {
        private static AudioSourceController _instance;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
