using System;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace AlvoLor.UI
{
    /// <summary>
    /// The area of a window that menus and other UI components are placed in.
    /// </summary>
    public class View : MonoBehaviour
    {
        public RectTransform RectTransform { get { return GetComponent<RectTransform>(); } }

        public event Action<Menu> OnMenuStacked;

        /// <summary>
        /// Instantiates a non-menu UI component into this view.
        /// </summary>
        public T ActivateComponent<T>(T prefab) where T : Component
        {
            return Instantiate(prefab, transform);
        }

        internal void RaiseMenuStacked(Menu menu)
        {
            if (OnMenuStacked != null)
                OnMenuStacked(menu);
        }
    }
}
