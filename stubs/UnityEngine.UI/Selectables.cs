// Stand-in for Unity's UI controls (UnityEngine.UI): they hold their values and fire their events when used.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public Transition transition;
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        /// <summary>As in Unity, a CanvasGroup above that is not interactable blocks the control.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.gameObject.components.Find(c => c is CanvasGroup && !c.destroyed) as CanvasGroup;
                if (group == null) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }
        public virtual void Select() { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>
        /// Unity acts only on the left mouse button; this stub invokes onClick for any button and
        /// for null event data.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) => OnPointerClick(null);
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public Graphic graphic;
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // Unity keeps a toggle on when turning it off would leave a group without
                // switch-off with none on; this stub lets it go off.
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && group != null) group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_IsOn && group != null && !group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        private readonly List<Toggle> _toggles = new List<Toggle>();
        public void RegisterToggle(Toggle t) { if (!_toggles.Contains(t)) _toggles.Add(t); }
        public void UnregisterToggle(Toggle t) => _toggles.Remove(t);
        internal void NotifyToggleOn(Toggle on)
        {
            // Members are found by scanning every Toggle whose group is this, not the registered
            // list Unity uses.
            foreach (var t in FindObjectsOfType<Toggle>()) if (t != on && t.group == this) t.isOn = false;
        }
        public void SetAllTogglesOff() { foreach (var t in FindObjectsOfType<Toggle>()) if (t.group == this) t.isOn = false; }
        public bool AnyTogglesOn() { foreach (var t in FindObjectsOfType<Toggle>()) if (t.group == this && t.isOn) return true; return false; }
    }

    public class Slider : Selectable
    {
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers does not re-clamp the value here, as Unity's
        /// setters do.
        /// </summary>
        public float maxValue = 1f;
        public bool wholeNumbers;
        [SerializeField] private float m_Value;
        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get => Mathf.InverseLerp(minValue, maxValue, m_Value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        public RectTransform fillRect;
        public RectTransform handleRect;
    }

    public class Scrollbar : Selectable
    {
        [System.Serializable] public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        [SerializeField] private float m_Value;
        public float value { get => m_Value; set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); } }
        public float size = 0.2f;
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public Scrollbar horizontalScrollbar;
        public Scrollbar verticalScrollbar;
        public MovementType movementType;
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [SerializeField] private Vector2 m_Normalized = new Vector2(0, 1);
        public Vector2 velocity { get; set; }
        /// <summary>
        /// A stored pair here; Unity derives it from content and viewport bounds and moves content
        /// when set.
        /// </summary>
        public Vector2 normalizedPosition { get => m_Normalized; set { if (m_Normalized == value) return; m_Normalized = value; onValueChanged.Invoke(value); } }
        public float horizontalNormalizedPosition { get => m_Normalized.x; set => normalizedPosition = new Vector2(value, m_Normalized.y); }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => normalizedPosition = new Vector2(m_Normalized.x, value); }
        public void StopMovement() => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    public class InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        [SerializeField] private string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnValidateInput onValidateInput;
        public int characterLimit;
        public ContentType contentType;
        public LineType lineType;
        public CharacterValidation characterValidation;
        public Text textComponent;
        public Graphic placeholder;
        public bool readOnly;
        public bool isFocused { get; private set; }
        public string text
        {
            get => m_Text;
            set
            {
                var v = value ?? "";
                // Unity also strips line breaks in single-line fields and applies
                // characterValidation here; this stub only truncates, e.g. limit 3 turns "abcd"
                // into "abc".
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_Text) return;
                m_Text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetTextWithoutNotify(string value) => m_Text = value ?? "";
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { isFocused = false; }
        /// <summary>What a player's typing does: each character passes the validator, then the edit ends.</summary>
        public void Type(string value)
        {
            isFocused = true;
            var s = "";
            foreach (var ch in value ?? "")
            {
                // Without a validator every character is kept, with no characterValidation or
                // readOnly check as in Unity.
                var c = onValidateInput != null ? onValidateInput(s, s.Length, ch) : ch;
                if (c != '\0') s += c;
            }
            text = s;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
    }

    public class Dropdown : Selectable
    {
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text;
            public Sprite image;
        }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int m_Value;
        /// <summary>
        /// Unity clamps to the option range; here any int is stored.
        /// </summary>
        public int value { get => m_Value; set { if (m_Value == value) return; m_Value = value; RefreshShownValue(); onValueChanged.Invoke(value); } }
        public Text captionText;
        /// <summary>
        /// Unity refreshes the shown value after adding or clearing options; these do not.
        /// </summary>
        public void AddOptions(List<string> opts) { foreach (var o in opts) options.Add(new OptionData(o)); }
        public void AddOptions(List<OptionData> opts) => options.AddRange(opts);
        public void ClearOptions() => options.Clear();
        public void RefreshShownValue() { if (captionText != null && m_Value < options.Count) captionText.text = options[m_Value].text; }
    }
}
