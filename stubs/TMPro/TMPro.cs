// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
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
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public TMP_Text textComponent { get; set; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = m_Text;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        [System.Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get; set; }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
