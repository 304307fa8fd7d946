/*
 * A menu that shows a title and text with buttons chosen by SetOptions; clicking a button closes
 * the box and then raises its OK, Yes or No event.
 */
using System;
using AlvoLor.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Menus
{
    /// <summary>
    /// A modal box with a title, a text and up to two buttons (Yes/Ok first, No second).
    /// </summary>
    public class MessageBox : Menu
    {
        public enum MessageBoxOptions
        {
            Ok,
            /// <summary>
            /// OkButton is another name for Ok; AllowEveryone and AllowLocalOnly show no buttons,
            /// Options shows one.
            /// </summary>
            OkButton = Ok,
            YesNo,
            AllowEveryone,
            AllowLocalOnly,
            Options
        }

        public Text TitleText;
        public Text MessageText;
        public NpButton[] Buttons;
        public RectTransform BlockingPlane;
        public RectTransform BoxRoot;
        public RectTransform ContentRoot;
        public Vector2 MaxSize = new Vector2(900f, 600f);

        private MessageBoxOptions options;

        public event Action OnOkClicked;
        public event Action OnYesClicked;
        public event Action OnNoClicked;

        public string Title
        {
            get { return TitleText.text; }
            set
            {
                TitleText.text = value;
                TitleText.gameObject.SetActive(!string.IsNullOrEmpty(value));
            }
        }

        public string Text
        {
            get { return MessageText.text; }
            set { MessageText.text = value; }
        }

        protected override void Awake()
        {
            // Cleared before base.Awake so that stacking a box leaves the menu below it visible.
            HidePreviousMenu = false;
            base.Awake();
            if (Buttons == null)
                Buttons = new NpButton[0];
            if (Buttons.Length > 0)
                Buttons[0].onClick.AddListener(() => Click(options == MessageBoxOptions.YesNo ? OnYesClicked : OnOkClicked));
            if (Buttons.Length > 1)
                Buttons[1].onClick.AddListener(() => Click(OnNoClicked));
            SetOptions(MessageBoxOptions.Ok);
        }

        /// <summary>
        /// Shows and labels the buttons for the options: one OK button, Yes and No, or none.
        /// </summary>
        public void SetOptions(MessageBoxOptions newOptions)
        {
            options = newOptions;
            bool yesNo = newOptions == MessageBoxOptions.YesNo;
            // Example: YesNo gives 2 visible buttons, Ok or Options 1, AllowEveryone or
            // AllowLocalOnly 0; hidden buttons are still labelled, every button past the first as
            // No.
            int count = yesNo ? 2 : newOptions == MessageBoxOptions.Ok || newOptions == MessageBoxOptions.Options ? 1 : 0;
            for (int i = 0; i < Buttons.Length; i++)
            {
                Buttons[i].gameObject.SetActive(i < count);
                if (Buttons[i].Text != null)
                    Buttons[i].Text.text = i == 0 ? (yesNo ? "Yes" : "OK") : "No";
            }
            if (BlockingPlane != null)
                BlockingPlane.gameObject.SetActive(newOptions != MessageBoxOptions.AllowEveryone);
        }

        private void Click(Action handler)
        {
            // Closing first raises OnClosed and restores the menu below before the button's event
            // runs, so a handler may stack a new menu on top.
            Close();
            if (handler != null)
                handler();
        }
    }
}
