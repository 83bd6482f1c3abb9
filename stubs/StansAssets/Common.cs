// Stand-in for Stan's Assets' common classes: SA.Common.Pattern.Singleton<T>,
// SA.Common.Models.Result and SA_StatusBar, written from their callers.
using UnityEngine;

namespace SA.Common.Pattern
{
    // One instance per run, made on first use on its own kept GameObject. Engine.Reset destroys it,
    // so the fake-null check makes a new one in the next run.
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject holder = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(holder);
                    _instance = holder.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}

namespace SA.Common.Models
{
    public class Result
    {
        public bool IsSucceeded;
    }
}

// Prints each text it is given.
public static class SA_StatusBar
{
    public static string text
    {
        set
        {
            Debug.Log("Status bar: " + value);
        }
    }
}
