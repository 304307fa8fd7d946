/*
 * Waiting-for-players menu that adds nothing to the base Menu.
 */
using AlvoLor.UI.Menus;

namespace Derby.UI.Menus
{
    public class WaitingForPlayersMenu : Menu
    {
    }
}
