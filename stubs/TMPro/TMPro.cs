// Stand-in for the TextMesh Pro UI library (TMPro): text, input field and dropdown state with their events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new();

        /// <summary>Setting a new text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] int m_Value;
        public List<OptionData> options = new();
        public DropdownEvent onValueChanged = new();

        /// <summary>Setting a new value fires onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); }
        }

        public void AddOptions(List<OptionData> newOptions) => options.AddRange(newOptions);
        public void RefreshShownValue() { }
    }
}
