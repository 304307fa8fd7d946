// Stand-in for the Unity engine (UnityEngine.UI): Slider; value is clamped to min..max, onValueChanged fires on a real change.
namespace UnityEngine.UI
{
    using System;
    using UnityEngine.Events;

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }

        public virtual float value { get => m_WholeNumbers ? MathF.Round(m_Value) : m_Value; set => Set(value); }

        public float normalizedValue
        {
            // Equal limits are tested exactly here, while Unity's Slider uses Mathf.Approximately,
            // so nearly equal limits give a ratio here and 0 in Unity.
            get => m_MinValue == m_MaxValue ? 0f : Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue));
            set => this.value = m_MinValue + (m_MaxValue - m_MinValue) * Clamp01(value);
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = input < m_MinValue ? m_MinValue : input > m_MaxValue ? m_MaxValue : input;
            if (m_WholeNumbers) v = MathF.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        private static float Clamp01(float t) => t < 0f ? 0f : t > 1f ? 1f : t;
    }
}
