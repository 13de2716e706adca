// Stand-in for the Unity engine: the UI components and events that the game's scripts use.
// Nothing is drawn; the host reads texts and invokes buttons by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() => listeners.ToList().ForEach(l => l());
    }

    public class UnityEvent<T>
    {
        private readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();

        public void AddListener(UnityAction<T> call) => listeners.Add(call);

        public void Invoke(T arg) => listeners.ToList().ForEach(l => l(arg));
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : MonoBehaviour
    {
        public readonly UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        private bool value = true;

        public readonly UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>
        /// A new value invokes onValueChanged with it.
        /// </summary>
        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class ScrollRect : MonoBehaviour
    {
    }

    public class Canvas : MonoBehaviour
    {
        /// <summary>
        /// Does nothing in this stub; in Unity it forces a layout update of every canvas.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
