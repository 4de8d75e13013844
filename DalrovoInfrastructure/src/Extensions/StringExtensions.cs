/*
 * Parses with the invariant culture, so "1.5" means one and a half on any device; bad text throws
 * FormatException.
 */
using System;
using System.Globalization;

namespace Dalrovo.Infrastructure.Extensions
{
	public static class StringExtensions
	{
		public static int ToInt32(this string text)
		{
			return Int32.Parse(text, CultureInfo.InvariantCulture);
		}

		public static double ToDouble(this string text)
		{
			return Double.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
