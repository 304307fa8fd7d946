/*
 * Converts unsigned 64-bit numbers to strings in a positional system whose digits are the
 * characters of an alphabet array, and parses them back. The base is the array's length. All
 * Encode calls share one static character buffer. Ready-made pairs cover the three built-in
 * alphabets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Derby.Tools
{
	public static class BaseEncoding
	{
		private static readonly List<char> Buffer = new List<char>(8);

		private static readonly char[] Base62 =
			"0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

		private static readonly char[] Base64 =
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();

		private static readonly char[] Hex = "0123456789ABCDEF".ToCharArray();

		public static string Encode(char[] encBase, ulong num)
		{
			// Zero would skip the loop below, so it is written as the alphabet's first digit.
			if (num == 0)
				return encBase[0].ToString();

			Buffer.Clear();

			var numBase = (ulong) encBase.Length;

			while (num != 0)
			{
				// Digits come out lowest first and are reversed afterwards. In Hex, 255 gives 'F'
				// (255 mod 16), then 'F' (15 mod 16), which reads as "FF".
				var modulus = num%numBase;
				num /= numBase;

				Buffer.Add(encBase[(int) modulus]);
			}

			Buffer.Reverse();

			return new string(Buffer.ToArray());
		}

		public static ulong Decode(char[] encBase, string input)
		{
			// Only carriage returns and newlines are trimmed from the ends; any other character
			// missing from the alphabet throws.
			input = input.Trim('\r', '\n');

			var chars = input.ToCharArray();
			var numBase = encBase.Length;
			ulong result = 0;

			for (var i = 0; i < chars.Length; i++)
			{
				var charInput = chars[i];
				var index = Array.IndexOf(encBase, charInput);

				if (index == -1)
				{
					var err = string.Format("The provided encoding does not support the \"{0}\" character.", charInput);
					throw new ArgumentException(err);
				}

				// Shifts the running value by one digit. In Hex, "1A" gives 1, then 1×16+10 = 26.
				result = result*(ulong) numBase + (ulong) index;
			}

			return result;
		}

		public static string EncodeBase62(ulong num)
		{
			return Encode(Base62, num);
		}

		public static ulong DecodeBase62(string input)
		{
			return Decode(Base62, input);
		}

		public static string EncodeBase64(ulong num)
		{
			return Encode(Base64, num);
		}

		public static ulong DecodeBase64(string input)
		{
			return Decode(Base64, input);
		}

		public static string EncodeHex(ulong num)
		{
			return Encode(Hex, num);
		}

		public static ulong DecodeHex(string input)
		{
			return Decode(Hex, input);
		}
	}
}
