// Stand-in for the Unity engine and its UI packages (UnityEngine.UI, TextMeshPro, EventSystems,
// Events): rect transforms, canvases, buttons, sliders, fields, dropdowns, images and texts. Nothing
// is drawn; the host invokes what a player's click, hover or typing would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The size is sizeDelta alone. In Unity, when anchorMin and anchorMax differ, the rect
        /// also stretches by the anchor span times the parent's size, which this stub ignores.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // The size goes straight into sizeDelta, which matches Unity only while the anchors on
            // that axis coincide.
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size, sizeDelta.y); else sizeDelta = new Vector2(sizeDelta.x, size);
        }
        internal void CopyRect(RectTransform o) { sizeDelta = o.sizeDelta; pivot = o.pivot; anchorMin = o.anchorMin; anchorMax = o.anchorMax; }
    }

    public static class RectTransformUtility
    {
        /// <summary>UI lives in screen space here: a rect's world position is its screen position.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 l = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(l.x, l.y);
            // The camera is ignored and the result is always true. Unity returns false when the
            // screen point's ray misses the rectangle's plane.
            return true;
        }
    }

    public class Canvas : Behaviour { }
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
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => calls.Add(a);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void Invoke(T0 v) { foreach (var c in calls.ToArray()) c(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) { }
        public Vector2 position;
        public Camera pressEventCamera;
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Filled }
        public enum FillMethod { Horizontal }
        public enum OriginHorizontal { Left }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour { public bool interactable = true; public Graphic targetGraphic; public Image image => targetGraphic as Image; }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>A click, as the host gives it: only an interactable, active button reacts.</summary>
        public void OnPointerClick(PointerEventData e) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        float v;
        public float value
        {
            get => v;
            set
            {
                float n = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) n = Mathf.Round(n);
                if (n == v) return;
                v = n; onValueChanged.Invoke(n);
            }
        }
    }
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string t = "";
        /// <summary>
        /// Every set raises onValueChanged, even with the same text; Unity's InputField returns
        /// without an event when the text is unchanged.
        /// </summary>
        public string text { get => t; set { t = value ?? ""; onValueChanged.Invoke(t); } }
    }
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { FitInParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1f;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        string t = "";
        public virtual string text { get => t; set => t = value ?? ""; }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        int v;
        public int value
        {
            get => v;
            set
            {
                int n = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (n == v) return;
                v = n; RefreshShownValue(); onValueChanged.Invoke(n);
            }
        }
        public void SetValueWithoutNotify(int n) { v = options.Count == 0 ? 0 : Mathf.Clamp(n, 0, options.Count - 1); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); v = 0; }
        public void AddOptions(List<string> list) { foreach (var s in list) options.Add(new OptionData(s)); }
        public void RefreshShownValue() { if (captionText != null && v < options.Count) captionText.text = options[v].text; }
    }
}

namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
namespace UnityEngine.Localization { internal static class NamespaceMarker { } }
namespace UnityEngine.Localization.Settings { internal static class NamespaceMarker { } }
