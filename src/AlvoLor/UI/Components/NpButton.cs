using UnityEngine.UI;

namespace AlvoLor.UI.Components
{
    /// <summary>
    /// A button that knows its label.
    /// </summary>
    public class NpButton : Button
    {
        private Text text;

        public Text Text
        {
            get { return text != null ? text : (text = GetComponentInChildren<Text>(true)); }
        }
    }
}
