/*
 * Gives typed, cached access to the UI manager singleton; the explicit cast throws if the
 * registered manager is another type.
 */
using AlvoLor.Core;
using AlvoLor.UI;

namespace Derby.UI
{
    public class DerbyUiManager : UiManager
    {
        private static DerbyUiManager instance;

        public static new DerbyUiManager Instance
        {
            get { return instance ?? (instance = (DerbyUiManager) Manager<UiManager>.Instance); }
        }
    }
}
