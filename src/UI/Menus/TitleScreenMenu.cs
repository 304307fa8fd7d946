/*
 * Title screen whose pulsing start button leads to the main menu; a player with an empty or
 * default name is sent to the name-change menu first, and the main menu opens once that menu
 * closes.
 */
using AlvoLor.Gameplay;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class TitleScreenMenu : Menu
    {
        public NpButton StartButton;

        protected override void Awake()
        {
            base.Awake();

            StartButton.onClick.AddListener(OnStartClicked);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Restarted on every enable, pulsing with no end.
            UiEffects.Pulsate(StartButton.image, 1.5f, float.PositiveInfinity, Vector3.one * 1.25f);
        }



        static void OnStartClicked()
        {
            var playerName = PlayerProfile.Main.PlayerName;
            if (string.IsNullOrEmpty(playerName) || playerName == PlayerProfile.DefaultPlayerName)
            {
                var changeNameMenu = MenuManager.ActivateMenu<ChangeNameMenu>();
                // The main menu opens only once the name menu closes.
                changeNameMenu.OnClosed += () => MenuManager.ActivateMenu<MainMenu>();
            }
            else
            {
                MenuManager.ActivateMenu<MainMenu>();
            }
        }
    }
}
