// Stand-in for UnityEngine.UI and the Canvas of the engine: the components keep their state (text,
// sprite, colour, value, isOn, interactable), Button and Toggle answer a click, Toggle works with its
// ToggleGroup, Slider clamps its value, InputField takes typed text, and HorizontalLayoutGroup lays
// its active children out in a row when they change.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;
        public Font font;
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// Sizes the rectangle to the sprite's own size in pixels.
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Unlike Unity, whose IsInteractable also returns false when an enclosing CanvasGroup
        /// blocks interaction, this stub reads only the interactable flag.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }

        /// A click of the player: runs onClick when the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Which pointer button clicked is ignored here; Unity's Button reacts only to the left
            // button.
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        public Graphic graphic;

        public ToggleEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); set => m_OnValueChanged = value; }

        public bool isOn { get => m_IsOn; set => Set(value); }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                var old = m_Group;
                m_Group = value;
                if (old) old.Unregister(this);
                if (value && IsActive())
                {
                    value.Register(this);
                    if (value != old && m_IsOn) value.NotifyToggleOn(this);
                }
            }
        }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            // Here the checkmark graphic is switched on and off through enabled; Unity's Toggle
            // keeps it enabled and fades its alpha instead.
            if (graphic) graphic.enabled = m_IsOn;
            onValueChanged.Invoke(m_IsOn);
        }

        /// A click of the player flips the toggle when it is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The pointer button in eventData is ignored here, while Unity's Toggle flips only on
            // a left click.
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        void OnEnable() { if (m_Group) m_Group.Register(this); }
        void OnDisable() { if (m_Group) m_Group.Unregister(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        [NonSerialized] List<Toggle> toggles;
        List<Toggle> Toggles => toggles ?? (toggles = new List<Toggle>());

        internal void Register(Toggle t) { if (!Toggles.Contains(t)) Toggles.Add(t); }
        internal void Unregister(Toggle t) => Toggles.Remove(t);

        /// Turns every other toggle of the group off when one turns on.
        public void NotifyToggleOn(Toggle toggle)
        {
            // No check is made that the toggle belongs to this group; Unity's NotifyToggleOn
            // throws an ArgumentException for a toggle outside the group.
            foreach (var t in Toggles.ToList()) if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() => Toggles.Any(t => t && t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t && t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            // This stub has no wholeNumbers rounding, and it orders a swapped min and max before
            // clamping, which Unity's Slider does not.
            v = Mathf.Clamp(v, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public int characterLimit;
        public Text textComponent;
        public Graphic placeholder;

        public SubmitEvent onEndEdit { get => m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text ?? "";
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == m_Text) return;
                m_Text = value;
                if (textComponent) textComponent.text = value;
                if (placeholder) placeholder.enabled = value.Length == 0;
                onValueChanged.Invoke(value);
            }
        }

        /// The player types text into the field and leaves it (the host's typed input).
        public void EnterText(string typed)
        {
            if (!IsActive() || !IsInteractable()) return;
            text = typed;
            onEndEdit.Invoke(text);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public bool vertical = true;
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : BaseRaycaster { }

    /// Lays its active children out in a row (left to right, spacing between them) when it is
    /// enabled and whenever the set of active children or their sizes change, as the engine's
    /// layout rebuild does.
    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
        [NonSerialized] string laidOut;

        void OnEnable() => laidOut = null;

        void LateUpdate()
        {
            var rt = transform as RectTransform;
            var kids = transform.children.Where(c => !c.destroyed && c.gameObject.activeSelf).Select(c => c as RectTransform).Where(c => c != null).ToList();
            var key = spacing + ";" + rt.sizeDelta + ";" + string.Join(",", kids.Select(k => k.GetInstanceID() + ":" + k.sizeDelta));
            if (key == laidOut) return;
            laidOut = key;
            float width = kids.Sum(k => k.sizeDelta.x) + spacing * Math.Max(0, kids.Count - 1);
            int col = (int)childAlignment % 3, row = (int)childAlignment / 3;
            var r = rt.rect;
            float x = col == 0 ? r.x : col == 1 ? r.x + (r.width - width) / 2 : r.x + r.width - width;
            foreach (var k in kids)
            {
                float h = k.sizeDelta.y, py = k.pivot.y;
                float y = row == 0 ? r.y + r.height - h * (1 - py) : row == 1 ? r.y + r.height / 2 + h * (py - 0.5f) : r.y + h * py;
                k.localPosition = new Vector3(x + k.sizeDelta.x * k.pivot.x, y, k.localPosition.z);
                x += k.sizeDelta.x + spacing;
            }
        }
    }
}
