/*
 * Lists how a menu may transition; Menu stores one per instance.
 */
namespace AlvoLor.UI.Menus.Transitions
{
    public enum MenuTransitionMethod
    {
        Disappear
    }
}
