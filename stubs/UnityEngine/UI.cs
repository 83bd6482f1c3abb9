// Stand-in for Unity's UI (UnityEngine.UI): Graphic, Image, RawImage, Text, Selectable, Button, Toggle.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        // What a tap does: nothing unless the button is interactable and shown.
        public bool Click()
        {
            if (!interactable || !enabled || gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            // The event system logs an exception in a click handler and the game goes on.
            return Engine.Guard(onClick.Invoke);
        }
    }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
