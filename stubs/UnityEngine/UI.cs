// Stand-in for Unity UI (UnityEngine.UI), the event system (UnityEngine.EventSystems) and UnityEvents
// (UnityEngine.Events): components keep their values; a host "click" runs a Button's press and onClick.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToList()) Engine.Guard(() => c()); }
    }
    [Serializable]
    public class UnityEvent<T0>
    {
        /// シーンでつないだ呼び出し: 相手と関数名（複製すると相手も複製を指す）
        [Serializable] public class PersistentCall { public Object target; public string methodName; }
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        public void Invoke(T0 arg)
        {
            foreach (var c in calls.ToList()) Engine.Guard(() => c(arg));
            // Persistent calls run after the AddListener ones and get no argument, so arg is not
            // passed, unlike Unity, which runs persistent calls first.
            foreach (var p in persistentCalls.ToList()) Engine.Guard(() => p.target.GetType().GetMethod(p.methodName).Invoke(p.target, null));
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void Start() { }
    }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static readonly EventSystem always = new EventSystem();
        /// <summary>
        /// Never null here, unlike Unity, where current is null when no EventSystem is active.
        /// </summary>
        public static EventSystem current => always;
        /// ホストの指は世界に触れる: UI の上ではない（UI はボタンを直接押す）
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
    public class PhysicsRaycaster : MonoBehaviour { }

    public enum EventTriggerType { PointerClick }
    /// シーンでつながれる 3D オブジェクトのタップ
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
        public List<Entry> triggers = new List<Entry>();
        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (var e in triggers.Where(e => e.eventID == EventTriggerType.PointerClick)) e.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }
    public class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public float lineSpacing = 1;
        /// 描画はないので、文字数から見積もる
        public float preferredWidth => (text ?? "").Length * fontSize * 0.6f;
        public float preferredHeight => fontSize * 1.2f * (1 + (text ?? "").Count(ch => ch == '\n'));
    }
    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent onClick_ = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => onClick_ ?? (onClick_ = new ButtonClickedEvent()); set => onClick_ = value; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [NonSerialized] SliderEvent onValueChanged_ = new SliderEvent();
        public SliderEvent onValueChanged { get => onValueChanged_ ?? (onValueChanged_ = new SliderEvent()); set => onValueChanged_ = value; }
        public float minValue = 0, maxValue = 1;
        [SerializeField] float value_;
        public float value
        {
            get => value_;
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == value_) return; value_ = v; onValueChanged.Invoke(v); }
        }
    }
    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }
        [NonSerialized] DropdownEvent onValueChanged_ = new DropdownEvent();
        public DropdownEvent onValueChanged { get => onValueChanged_ ?? (onValueChanged_ = new DropdownEvent()); set => onValueChanged_ = value; }
        [SerializeField] int value_;
        public int value
        {
            get => value_;
            // There is no clamping to the option count, unlike Unity's Dropdown, which keeps value
            // within its options.
            set { if (value == value_) return; value_ = value; onValueChanged.Invoke(value); }
        }
    }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void StopMovement() { }
    }
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Defaults to 2 here, unlike Unity's CanvasScaler, whose default is 1.
        /// </summary>
        public float scaleFactor = 2;
    }
    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int bottom;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Always false, unlike Unity, which tests the point against the rectangle.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => false;
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // rect and cam are ignored: the point is scaled to a 375-wide screen and measured from
            // its centre, so on 750 by 1334 the point (750, 1334) gives (187.5, 333.5). Unity maps
            // into the rectangle's own space.
            localPoint = screenPoint / (Screen.width / 375f) - new Vector2(375f / 2, Screen.height / (Screen.width / 375f) / 2);
            return true;
        }
    }
}
