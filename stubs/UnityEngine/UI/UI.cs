// A plain stand-in for the Unity engine's UI part, written for these scripts: text, image, input
// field and button components that keep what they would display.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        /// <summary>The object's RectTransform (a plain Transform is replaced by one first).</summary>
        public RectTransform rectTransform => (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class InputField : MonoBehaviour
    {
        private string value = "";

        /// <summary>Never null.</summary>
        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
