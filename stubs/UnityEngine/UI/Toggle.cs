// Stand-in for the Unity engine (UnityEngine.UI): Toggle and ToggleGroup; onValueChanged fires on a real change.
namespace UnityEngine.UI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.Toggles.Remove(this);
                m_Group = value;
                if (value != null && !value.Toggles.Contains(this)) value.Toggles.Add(this);
                if (value != null && m_IsOn) value.NotifyToggleOn(this);
            }
        }

        /// <summary>In a group that does not allow switching off, the last toggle on stays on.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                if (!value && m_Group != null && !m_Group.allowSwitchOff) return;
                m_IsOn = value;
                if (value && m_Group != null) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        protected override void Awake()
        {
            if (m_Group != null && !m_Group.Toggles.Contains(this)) m_Group.Toggles.Add(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        internal readonly List<Toggle> Toggles = new List<Toggle>();

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            bool allow = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var other in Toggles.ToArray())
            {
                if (other != toggle && other != null) other.isOn = false;
            }
            allowSwitchOff = allow;
        }
    }
}
