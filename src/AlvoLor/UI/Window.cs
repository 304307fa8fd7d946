using System.Collections.Generic;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace AlvoLor.UI
{
    /// <summary>
    /// A window holding a stack of menus inside its View.
    /// </summary>
    public class Window : MonoBehaviour
    {
        public View View;

        internal readonly List<Menu> Menus = new List<Menu>();

        public Menu ActiveMenu
        {
            get { return Menus.Count > 0 ? Menus[Menus.Count - 1] : null; }
        }
    }
}
