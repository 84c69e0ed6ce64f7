// Stand-in for UnityEngine.UI (uGUI) and Canvas (UIModule): Graphic, Image, Text, Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect, InputField, Dropdown.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        UnityAction m_OnDirtyLayout, m_OnDirtyVertices, m_OnDirtyMaterial;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }
        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These run only the registered callbacks, whereas uGUI's Graphic also queues itself for a
        /// layout, mesh or material rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { if (IsActive()) m_OnDirtyLayout?.Invoke(); }
        public virtual void SetVerticesDirty() { if (IsActive()) m_OnDirtyVertices?.Invoke(); }
        public virtual void SetMaterialDirty() { if (IsActive()) m_OnDirtyMaterial?.Invoke(); }
        // Sets the size to the source art's pixel size; stand-in sprites carry no pixels, so there is nothing to apply.
        public virtual void SetNativeSize() { }

        public void RegisterDirtyLayoutCallback(UnityAction action) => m_OnDirtyLayout += action;
        public void UnregisterDirtyLayoutCallback(UnityAction action) => m_OnDirtyLayout -= action;
        public void RegisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVertices += action;
        public void UnregisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVertices -= action;
        public void RegisterDirtyMaterialCallback(UnityAction action) => m_OnDirtyMaterial += action;
        public void UnregisterDirtyMaterialCallback(UnityAction action) => m_OnDirtyMaterial -= action;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); }
        }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Unset, it takes the Graphic on the same GameObject, as the editor does when the component is added.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic is null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set => m_TargetGraphic = value;
        }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>
        /// Only the component's own flag counts; uGUI also returns false when a parent CanvasGroup
        /// blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
    }

    /// <summary>
    /// No ISubmitHandler is implemented, so unlike uGUI's Button a submit press does not click it.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// No ToggleGroup is consulted, so turning this on never turns a sibling off as uGUI's
        /// group does.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_MinValue, m_MaxValue = 1f, m_Value;
        SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [System.Serializable] public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            // Stored and reported at once; uGUI's ScrollRect derives it from the content and
            // viewport rects, moves the content, and reports changes in LateUpdate.
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_NormalizedPosition) return;
                m_NormalizedPosition = v;
                m_OnValueChanged.Invoke(v);
            }
        }
        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }
    }

    public class InputField : Selectable
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public string text
        {
            get => m_Text;
            // No character limit or content validation is applied, unlike uGUI's InputField.
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value
        {
            get => m_Value;
            // No options list exists, so any int is kept; uGUI's Dropdown clamps to the option
            // range and, while playing, ignores the set when there are no options.
            set
            {
                if (value == m_Value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
