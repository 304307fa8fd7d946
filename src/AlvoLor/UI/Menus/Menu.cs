/*
 * Base for stacked screens: MenuManager drives its OnStacked, OnGainedFocus, OnLostFocus and
 * OnUnstacked hooks, and Close hands the instance to MenuManager.CloseMenu.
 */
using System;
using AlvoLor.UI.Menus.Transitions;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Menus
{
    /// <summary>
    /// A screen on the main window's stack; MenuManager stacks it, Close pops it.
    /// </summary>
    public class Menu : MonoBehaviour
    {
        public bool DisableBackButton;
        /// <summary>
        /// Read by MenuManager.ActivateMenu to deactivate the covered menu; CloseMenu reactivates
        /// it when this one closes.
        /// </summary>
        public bool HidePreviousMenu = true;
        public Button BackButton;
        public MenuTransitionMethod TransitionMethod;

        public RectTransform RectTransform { get; private set; }
        public bool HasFocus { get; private set; }
        /// <summary>
        /// Set by MenuManager when the menu is popped, making further closes no-ops.
        /// </summary>
        internal bool IsClosed;
        internal int StackedFrame;

        public event Action OnClosed;

        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            // Wired to Back rather than Close, so DisableBackButton also blocks the on-screen
            // button; subclasses overriding Awake must call this base.
            if (BackButton != null)
                BackButton.onClick.AddListener(Back);
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void Update()
        {
        }

        public virtual void OnStacked()
        {
        }

        public virtual void OnUnstacked()
        {
        }

        public virtual void OnGainedFocus()
        {
            HasFocus = true;
        }

        public virtual void OnLostFocus()
        {
            HasFocus = false;
        }

        /// <summary>
        /// Pops this menu, raises OnClosed, gives focus back to the menu below and destroys this
        /// one.
        /// </summary>
        public virtual void Close()
        {
            MenuManager.CloseMenu(this);
        }

        protected virtual void OnBackButtonClicked()
        {
            Close();
        }

        internal void Back()
        {
            // Shared by the Escape handler and BackButton; subclasses change what back does by
            // overriding OnBackButtonClicked.
            if (!DisableBackButton)
                OnBackButtonClicked();
        }

        internal void RaiseClosed()
        {
            if (OnClosed != null)
                OnClosed();
        }
    }
}
