// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike TextMeshPro, this stub builds no glyph mesh. Text is only stored and marks the
    /// graphic dirty, so the characters of the string are never drawn.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public float alpha
        {
            get => color.a;
            set { var c = color; color = new Color(c.r, c.g, c.b, value); }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Focus only routes keyboard typing to the field; the text is set directly.
        public void ActivateInputField() { }
        public void DeactivateInputField() { }
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        [System.Serializable] public class OptionData { public string text; }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value
        {
            get => m_Value;
            set
            {
                // Unlike TMP_Dropdown, a value change here refreshes no shown caption, because
                // this stub has no caption text.
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData { text = o });
        }
    }
}
