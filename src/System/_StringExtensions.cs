using System.Globalization;

namespace System
{
	internal static class _StringExtensions
	{
		/// <summary>
		/// Drops the zero padding at the end of a fixed-size text.
		/// </summary>
		public static string TrimZero(this string text) => text.TrimEnd('\0');

		/// <summary>
		/// Parses a date and time such as "2026/12/14 10:30" with the invariant culture.
		/// </summary>
		public static bool ToDateTime(this string text, out DateTime time)
		{
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
		}
	}
}
