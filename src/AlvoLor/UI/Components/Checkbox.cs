/*
 * Keeps the checked state in a serialized field and mirrors it on CheckMark. OnValueChanged fires
 * only when the value actually changes. Awake hooks a Button on the same object to flip the value
 * and shows the serialized initial value without raising the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Components
{
    /// <summary>
    /// An on/off box; a Button on the same object toggles it.
    /// </summary>
    public class Checkbox : MonoBehaviour
    {
        public GameObject CheckMark;

        [SerializeField]
        private bool isChecked;

        public event Action<bool> OnValueChanged;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (CheckMark != null)
                    CheckMark.SetActive(value);
                if (OnValueChanged != null)
                    OnValueChanged(value);
            }
        }

        protected virtual void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(() => IsChecked = !IsChecked);
            if (CheckMark != null)
                CheckMark.SetActive(isChecked);
        }
    }
}
