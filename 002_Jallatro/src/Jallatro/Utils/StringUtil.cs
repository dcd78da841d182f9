/*
 * Number and word formatting for labels. AbbreviateNumber shortens large amounts with a K, M or B
 * suffix ("12.5K", "3M"), keeping at most the given number of decimals and dropping trailing
 * zeros; amounts below a thousand are shown whole. AddCommasAtThousands writes the full amount
 * with comma groups ("1,234,567").
 */
using System;
using System.Globalization;

namespace Jallatro.Utils
{
	public class StringUtil
	{
		private static readonly string[] SUFFIXES = { "K", "M", "B" };

		/// <summary>
		/// With roundDown, the shown value is cut rather than rounded, so an amount never reads as
		/// more than it is: 999,999 reads "999.99K" rather than "1M".
		/// </summary>
		public static string AbbreviateNumber(int number, int decimals = 1, bool roundDown = false)
		{
			double value = number;
			double scale = Math.Pow(10, decimals);
			string suffix = string.Empty;

			// A value that rounds up to 1000 takes the next suffix, so 999,999 reads "1M".
			double limit = roundDown ? 1000 : 1000 - 0.5 / scale;

			for (int i = 0; i < SUFFIXES.Length && Math.Abs(value) >= limit; i++)
			{
				value /= 1000;
				suffix = SUFFIXES[i];
			}

			if (suffix.Length == 0)
			{
				return number.ToString(CultureInfo.InvariantCulture);
			}

			value = roundDown ? Math.Truncate(value * scale) / scale : Math.Round(value, decimals, MidpointRounding.AwayFromZero);

			return value.ToString(decimals > 0 ? "0." + new string('#', decimals) : "0", CultureInfo.InvariantCulture) + suffix;
		}

		public static string AddCommasAtThousands(int number)
		{
			return number.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static string FirstLetterToUpper(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			return char.ToUpper(text[0]) + text.Substring(1);
		}
	}
}
