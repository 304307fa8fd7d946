// Stand-in for the Unity engine (UnityEngine.UI): InputField; text is cut to characterLimit, onValueChanged fires on a real change.
namespace UnityEngine.UI
{
    using System;
    using UnityEngine.Events;

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        private int caret;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>Raised by the host when typing ends.</summary>
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>0 means no limit.</summary>
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }

        public int caretPosition { get => Math.Min(caret, text.Length); set => caret = Math.Clamp(value, 0, text.Length); }

        public string text
        {
            get => m_Text ?? "";
            set
            {
                value = (value ?? "").Replace("\0", "");
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (value == text) return;
                m_Text = value;
                caret = Math.Min(caret, value.Length);
                onValueChanged.Invoke(value);
            }
        }
    }
}
