using AlvoLor.UI;
using AlvoLor.UI.Menus;

namespace Derby.UI.Menus
{
    public class DerbyMenu : Menu
    {
        /// <summary>
        /// Indicates if this menu should use the <see cref="Components.PlayerProfileBar"/> while it's active. 
        /// </summary>
        public bool UsePlayerProfileBar = true;

        public override void OnStacked()
        {
            base.OnStacked();

            // Runs every time the menu is pushed onto the stack; ShowPlayerProfileBar ignores
            // repeats.
            if (UsePlayerProfileBar)
                DerbyMenuManager.ShowPlayerProfileBar();
        }
    }
}
