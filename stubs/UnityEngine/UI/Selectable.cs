// Stand-in for the Unity engine (UnityEngine.UI): Selectable and Button; a click is onClick.Invoke() (the host does it) or OnSubmit.
namespace UnityEngine.UI
{
    using System;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        [NonSerialized] private Image m_Image;

        /// <summary>The target graphic; by default the Image on the same GameObject.</summary>
        public Image image
        {
            get => m_Image != null ? m_Image : m_Image = GetComponent<Image>();
            set => m_Image = value;
        }

        /// <summary>False if it or an enclosing CanvasGroup is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Presses the button when it is active and interactable.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }
}
