/*
 * Mask replaces the first length characters with the mask character, so Mask("abcdef", '*', 2)
 * gives "**cdef". A length longer than the string masks all of it, and blank input returns
 * defaultValue. FirstCharToUpper uppercases only the first character.
 */
namespace PrivoLix.StyleGuard.Core.Extensions {
	public static class StringExtension {
		public static string Mask(this string str, char mask, int length, string defaultValue = "") {
			if (string.IsNullOrWhiteSpace(str)) {
				return defaultValue;
			}
			int bounds = str.Length - length;
			if (length <= 0) {
				return str;
			}
			if (length > str.Length) {
				bounds = 0;
				length = str.Length;
			}

			return new string(mask, length) + str.Substring(length, bounds);
		}

		public static string FirstCharToUpper(this string str) {
			if (string.IsNullOrEmpty(str)) {
				return string.Empty;
			}
			return char.ToUpper(str[0]) + str.Substring(1);
		}
	}
}
