/*
 * Parses an "x,y" attribute of a tutorial XML element into a Vector2 for the partial
 * TutorialManager.
 */
namespace Derby.Tutorial {
    using System.Globalization;
    using System.Xml.Linq;
    using UnityEngine;

    public partial class TutorialManager {
        /// <summary>
        /// Reads an attribute written as "x,y". False when it is absent or malformed.
        /// </summary>
        private static bool TryParseVector2(XElement element, string attributeName, string id, out Vector2 result) {
            // result is zero on every false return; an absent attribute logs nothing, while a
            // malformed one logs a warning.
            result = Vector2.zero;
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null) return false;
            string[] parts = attribute.Value.Split(',');
            float x, y;
            // Both parts are parsed with the invariant culture after trimming, so "1.5, -2" gives
            // (1.5, -2) on any device locale, while "1,5,2" splits into three parts and fails.
            if (parts.Length != 2
                || !float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
                Debug.LogWarningFormat("Tutorial message \"{0}\" has a malformed {1}: \"{2}\"", id, attributeName, attribute.Value);
                return false;
            }
            result = new Vector2(x, y);
            return true;
        }
    }
}
