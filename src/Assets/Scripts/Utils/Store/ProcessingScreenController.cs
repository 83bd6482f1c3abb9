using UnityEngine;

namespace Assets.Scripts.Utils.Store
{
    /// <summary>
    /// The store's processing screen; StoreController finds it but calls nothing on it.
    /// </summary>
    public class ProcessingScreenController : MonoBehaviour
    {
    }
}
