using System.Text;
using UnityEngine;
using UnityEngine.Networking.Types;
using Object = UnityEngine.Object;

namespace Derby.Tools
{
    /// <summary>
    /// Static helpers that turn a numeric match NetworkID into a hyphen-grouped code for display
    /// and back again.
    /// </summary>
    public static class NetworkTools
    {
        /// <summary>
        /// One shared builder reused by every call, so FormatNetworkId is not reentrant and expects
        /// calls from a single thread.
        /// </summary>
        private static readonly StringBuilder StringBuilder = new StringBuilder();

        /// <summary>
        /// Formats an instance of <see cref="NetworkID"/> to a sequence of hyphen-separated four-character
        /// numbers (ex.: `XXXX-XXXX-XXXX-XXXX`), up to 16 characters (ignoring the hyphens).
        /// </summary>
        /// <param name="networkId">The network id to be formatted.</param>
        /// <returns>The formatted network id.</returns>
        public static string FormatNetworkId(NetworkID networkId)
        {
            // The id is written as its unsigned decimal value before grouping, so the code holds
            // digits only.
            return FormatNetworkId(((ulong) networkId).ToString());
        }

        /// <summary>
        /// Formats a raw network id into a sequence of hyphen-separated four-character
        /// numbers (ex.: `XXXX-XXXX-XXXX-XXXX`).
        /// </summary>
        /// <param name="rawNetworkId">The raw network id to be converted.</param>
        /// <returns>The formatted network id.</returns>
        public static string FormatNetworkId(string rawNetworkId)
        {
            // Clears what the previous call left in the shared builder.
            StringBuilder.Length = 0;

            // At most 16 characters are read; anything past that is dropped. An empty string
            // yields an empty result.
            for (var i = 0; i < rawNetworkId.Length && i < 16; i += 4)
            {
                if (i != 0)
                {
                    StringBuilder.Append('-');
                }

                // The last group takes whatever is left, so a shorter id ends in a short group,
                // e.g. "123456789" becomes "1234-5678-9".
                if (i + 4 >= rawNetworkId.Length)
                {
                    var rest = rawNetworkId.Substring(i, rawNetworkId.Length - i);

                    StringBuilder.Append(rest);
                    break;
                }

                StringBuilder.Append(rawNetworkId.Substring(i, 4));
            }

            return StringBuilder.ToString();
        }

        /// <summary>
        /// Attempts to parse a network id from a given formatted string.
        /// </summary>
        /// <param name="formattedNetworkId">The network id formatted string.</param>
        /// <param name="networkId">When the method returns, contains the resulting network id.</param>
        /// <returns>True, if the parsing succeeds, false otherwise.</returns>
        public static bool TryParseNetworkId(string formattedNetworkId, out NetworkID networkId)
        {
            // Every hyphen is removed wherever it sits, so grouping is not checked, only that the
            // remaining digits fit in a ulong.
            var id = formattedNetworkId.Replace("-", string.Empty);

            ulong rawId;

            if (!ulong.TryParse(id, out rawId))
            {
                // On failure the out value is set to all bits set; callers should rely on the
                // return value, not on this.
                networkId = unchecked((NetworkID) (-1L));
                return false;
            }

            networkId = (NetworkID) rawId;
            return true;
        }
    }
}
