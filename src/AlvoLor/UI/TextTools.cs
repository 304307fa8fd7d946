/*
 * Extension that rewrites caret-delimited colour tokens as Unity rich-text colour tags, closing
 * any open tag before the next one and at the end.
 */
using System.Text;

namespace AlvoLor.UI
{
    public static class TextTools
    {
        /// <summary>
        /// Turns <c>^colour^</c> tokens (a name or #hex) into rich-text colour tags.
        /// </summary>
        public static string ToRichText(this string text)
        {
            // Null, empty or caret-free input comes back as the same string.
            if (string.IsNullOrEmpty(text) || text.IndexOf('^') < 0)
                return text;
            var sb = new StringBuilder();
            bool open = false;
            for (int i = 0; i < text.Length; i++)
            {
                // Pairs this caret with the next one; example: "^red^Hi ^#ff0000^there" becomes
                // "<color=red>Hi </color><color=#ff0000>there</color>".
                int end = text[i] == '^' ? text.IndexOf('^', i + 1) : -1;
                // Adjacent carets, or a token holding anything but letters, digits and '#', such
                // as a space, leave the caret as plain text.
                if (end > i + 1 && IsColour(text, i + 1, end))
                {
                    if (open)
                        sb.Append("</color>");
                    sb.Append("<color=").Append(text, i + 1, end - i - 1).Append('>');
                    open = true;
                    i = end;
                }
                else
                {
                    sb.Append(text[i]);
                }
            }
            if (open)
                sb.Append("</color>");
            return sb.ToString();
        }

        private static bool IsColour(string s, int start, int end)
        {
            for (int i = start; i < end; i++)
                if (!char.IsLetterOrDigit(s[i]) && s[i] != '#')
                    return false;
            return true;
        }
    }
}
