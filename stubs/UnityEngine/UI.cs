// Stand-in for the Unity engine's UI, events, event systems, TextMeshPro and URP volume packages:
// they hold their values; the host sends pointer events to them. Own code, written from what the
// scripts, the example and the tests call.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
    public enum EventTriggerType { PointerEnter, PointerExit, PointerClick }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class EventTrigger : Behaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private static readonly Material defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
        private Material materialField;

        public Color color = Color.white;
        public bool raycastTarget = true;

        public Material material { get => materialField ?? defaultMaterial; set => materialField = value; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        private float minField, maxField = 1f, valueField;

        public RectTransform fillRect;

        public float minValue { get => minField; set { minField = value; this.value = valueField; } }
        public float maxValue { get => maxField; set { maxField = value; this.value = valueField; } }
        public float value { get => valueField; set => valueField = Mathf.Clamp(value, minField, maxField); }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center }
    public enum FontStyles { Normal, Bold }

    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;

        public float alpha { get => color.a; set => color.a = value; }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public int value;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }

        /// <summary>
        /// The overrides argument is ignored and a second component of the same type is added. In
        /// Unity, Add throws if the type is already present and, when overrides is true, marks the
        /// new component's parameters as overridden.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class ClampedFloatParameter
    {
        private readonly float min, max;
        private float valueField;

        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            valueField = value;
        }

        public float value { get => valueField; set => valueField = Mathf.Clamp(value, min, max); }

        /// <summary>
        /// This stub only sets the clamped value. In Unity, Override also sets the parameter's
        /// overrideState to true.
        /// </summary>
        public void Override(float x) => value = x;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class DepthOfField : VolumeComponent
    {
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
        public ClampedFloatParameter aperture = new ClampedFloatParameter(5.6f, 1f, 32f);
    }
}
