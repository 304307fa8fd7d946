/*
 * Keeps one lazily built main window in static state, rebuilt once the scene destroys it, plus a
 * per-type cache of menu prefabs loaded from Resources. Opening a menu instantiates its prefab
 * under the window's view and pushes it on the window's list, taking focus from the menu below and
 * possibly hiding it. Closing removes it, raises its OnClosed, gives focus back to whatever is
 * then on top and destroys it. Update turns an Escape release into Back on the top menu, at most
 * once per frame, using backFrame and each menu's StackedFrame.
 */
using System;
using System.Collections.Generic;
using AlvoLor.Core;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace AlvoLor.UI
{
    /// <summary>
    /// Keeps the main window's stack of menus. Menu prefabs are loaded from Resources at
    /// "Menus/&lt;TypeName&gt;" (the message box at "Menus/MessageBox" unless MessageBoxPrefab is
    /// set). The window belongs to the current scene.
    /// </summary>
    public class MenuManager : Manager<MenuManager>
    {
        public const string MenuPrefabPath = "Menus/";

        public MessageBox MessageBoxPrefab;

        private static bool useBackButtonToClose = true;
        /// <summary>
        /// Starts at -1, which Time.frameCount never equals, so the frame check in
        /// UseBackButtonToClose passes until Escape first closes a menu.
        /// </summary>
        private static int backFrame = -1;
        private static Window mainWindow;
        private readonly Dictionary<Type, Menu> prefabs = new Dictionary<Type, Menu>();

        public static Window MainWindow
        {
            // Unity's overloaded != treats a destroyed window as null; this turns it into a true
            // null, so plain C# null checks also see it as gone.
            get { return mainWindow != null ? mainWindow : null; }
        }

        /// <summary>
        /// Whether back/Escape closes menus; false for the rest of a frame in which it already
        /// closed one.
        /// </summary>
        public static bool UseBackButtonToClose
        {
            // Example: if Escape closes a menu on frame 300, backFrame is 300 and this reads false
            // for every later check in frame 300, then true again on frame 301 if the flag is
            // still set.
            get { return useBackButtonToClose && backFrame != Time.frameCount; }
            set { useBackButtonToClose = value; }
        }

        public Transform MenuTransform
        {
            get
            {
                EnsureMainWindowExists();
                return mainWindow.View.transform;
            }
        }

        protected override void AwakeManager()
        {
            base.AwakeManager();
            if (MessageBoxPrefab == null)
                MessageBoxPrefab = GetMenuPrefab<MessageBox>();
        }

        protected virtual void Update()
        {
            // Key up, as the game's own Escape checks use; a menu stacked this frame ignores it.
            Menu menu = MainWindow != null ? mainWindow.ActiveMenu : null;
            if (menu == null || menu.DisableBackButton || menu.StackedFrame == Time.frameCount || !UseBackButtonToClose
                || !UnityEngine.Input.GetKeyUp(KeyCode.Escape))
                return;
            // Set before Back runs, so code that reacts to the close in this frame already sees
            // UseBackButtonToClose as false.
            backFrame = Time.frameCount;
            menu.Back();
        }

        public static Menu GetMenuPrefab(Type type)
        {
            Menu prefab;
            var prefabs = Instance.prefabs;
            if (!prefabs.TryGetValue(type, out prefab))
            {
                var go = Resources.Load<GameObject>(MenuPrefabPath + type.Name);
                // GetComponent(type) finds a component of that type or a subclass on the prefab
                // root; a missing asset or component caches null, so the load and the error happen
                // once per type.
                prefabs[type] = prefab = go != null ? (Menu) go.GetComponent(type) : null;
                if (prefab == null)
                    Debug.LogError("No menu prefab at Resources/" + MenuPrefabPath + type.Name);
            }
            return prefab;
        }

        public static T GetMenuPrefab<T>() where T : Menu
        {
            return (T) GetMenuPrefab(typeof(T));
        }

        public static T ActivateMenu<T>() where T : Menu
        {
            return ActivateMenuByPrefab(GetMenuPrefab<T>());
        }

        public static T ActivateMenuByPrefab<T>(T prefab) where T : Menu
        {
            EnsureMainWindowExists();
            return (T) ActivateMenu(Instantiate(prefab, mainWindow.View.transform));
        }

        /// <summary>
        /// Stacks a menu instance on the main window; the menu below loses focus and is hidden if
        /// the new one hides it.
        /// </summary>
        public static Menu ActivateMenu(Menu menu)
        {
            EnsureMainWindowExists();
            var menus = mainWindow.Menus;
            // Drops menus destroyed outside CloseMenu so ActiveMenu refers to a live one.
            menus.RemoveAll(m => m == null);
            // A menu opened over message boxes closes them.
            while (!(menu is MessageBox) && mainWindow.ActiveMenu is MessageBox)
                mainWindow.ActiveMenu.Close();

            menu.transform.SetParent(mainWindow.View.transform, false);
            menu.transform.SetAsLastSibling();
            Menu previous = mainWindow.ActiveMenu;
            if (previous != null)
            {
                if (previous.HasFocus)
                    previous.OnLostFocus();
                // Message boxes clear this flag in their Awake, so the menu under a box stays
                // visible.
                if (menu.HidePreviousMenu)
                    previous.gameObject.SetActive(false);
            }
            menus.Add(menu);
            menu.StackedFrame = Time.frameCount;
            // Activated before the focus and stack callbacks, so a menu whose prefab was inactive
            // has had Awake and OnEnable by the time they run.
            menu.gameObject.SetActive(true);
            menu.OnGainedFocus();
            menu.OnStacked();
            mainWindow.View.RaiseMenuStacked(menu);
            return menu;
        }

        public static MessageBox ActivateMessageBox(string title, string text, MessageBox.MessageBoxOptions options = MessageBox.MessageBoxOptions.Ok)
        {
            EnsureMainWindowExists();
            var box = (MessageBox) ActivateMenu(Instantiate(Instance.MessageBoxPrefab, mainWindow.View.transform));
            box.Title = title;
            box.Text = text;
            box.SetOptions(options);
            return box;
        }

        public static MessageBox ActivateMessageBox(string text, MessageBox.MessageBoxOptions options)
        {
            return ActivateMessageBox(string.Empty, text, options);
        }

        /// <summary>
        /// Pops and destroys every menu without raising OnClosed.
        /// </summary>
        public static void DeactivateMenus()
        {
            if (MainWindow == null)
                return;
            var menus = mainWindow.Menus;
            // Pops from the top down; each menu is flagged closed first, so a later Close on it
            // does nothing, and no focus is handed on because every menu is removed.
            while (menus.Count > 0)
            {
                Menu menu = menus[menus.Count - 1];
                menus.RemoveAt(menus.Count - 1);
                if (menu == null)
                    continue;
                menu.IsClosed = true;
                if (menu.HasFocus)
                    menu.OnLostFocus();
                menu.OnUnstacked();
                Destroy(menu.gameObject);
            }
        }

        internal static void CloseMenu(Menu menu)
        {
            // Makes a second close a no-op, e.g. a button pressed twice before the end-of-frame
            // Destroy removes the menu.
            if (menu.IsClosed)
                return;
            menu.IsClosed = true;
            if (mainWindow != null)
                mainWindow.Menus.Remove(menu);
            if (menu.HasFocus)
                menu.OnLostFocus();
            menu.OnUnstacked();
            menu.RaiseClosed();
            // OnClosed may have stacked another menu; otherwise the menu below comes back.
            Menu top = MainWindow != null ? mainWindow.ActiveMenu : null;
            // If the closed menu was not on top, the top still has focus and nothing changes;
            // otherwise the menu below is reactivated in case it was hidden. Example: B over A
            // with A hidden; closing B shows A and calls its OnGainedFocus.
            if (top != null && !top.HasFocus)
            {
                top.gameObject.SetActive(true);
                top.OnGainedFocus();
            }
            Destroy(menu.gameObject);
        }

        protected static void EnsureMainWindowExists()
        {
            // The window is an ordinary scene object, so after a scene change this Unity null
            // check fails and a fresh window is built.
            if (mainWindow != null)
                return;
            var go = new GameObject("MainWindow");
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            mainWindow = go.AddComponent<Window>();
            var view = new GameObject("View");
            view.AddComponent<RectTransform>();
            view.transform.SetParent(go.transform, false);
            mainWindow.View = view.AddComponent<View>();
            mainWindow.View.RectTransform.FullStretch();
        }
    }
}
