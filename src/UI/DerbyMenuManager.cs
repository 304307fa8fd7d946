/*
 * Adds a typed, cached accessor to the menu manager and a static helper that puts a player profile
 * bar from the assigned prefab into the main window view, at most one at a time.
 */
using Derby.UI.Components;
using AlvoLor.Core;
using AlvoLor.UI;

namespace Derby.UI
{
    public class DerbyMenuManager : MenuManager
    {
        private static DerbyMenuManager instance;

        public static new DerbyMenuManager Instance
        {
            // The as cast yields null when the registered manager is not a DerbyMenuManager, and a
            // null result is not cached.
            get { return instance ?? (instance = Manager<MenuManager>.Instance as DerbyMenuManager); }
        }

        public PlayerProfileBar PlayerProfileBarPrefab;

        public static void ShowPlayerProfileBar()
        {
            // An existing bar instance means it is already on screen, so a second one is not
            // activated.
            if (PlayerProfileBar.Instance != null)
                return;

            EnsureMainWindowExists();
            MainWindow.View.ActivateComponent(Instance.PlayerProfileBarPrefab);
        }
    }
}
