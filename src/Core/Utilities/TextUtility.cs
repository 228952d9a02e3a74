/*
 * Checks single characters against rules for file names, user names and passwords, and packs
 * four-character codes into an int and back through TextEncoding.
 */
using System;
using System.Security.Cryptography;
namespace BELRIRA.Core.Utilities {
	/// <summary>
	/// Defines consistency implementation for text-based utility.
	/// </summary>
	internal static class TextUtility {
		private static readonly char[] _ForbiddenChars = {
			'<', '>', ':', '"', '/', '\\', '|', '?', '*'
		};
		internal static bool IsForbiddenChar(char c) {
			for (var i = 0; i < _ForbiddenChars.Length; i++) {
				if (c == _ForbiddenChars[i]) {
					return true;
				}
			}
			return false;
		}
		internal static bool IsAllowedUsernameChar(char c) {
			// The 32..126 range limits IsLetterOrDigit to ASCII, so both 'é' and '_' are rejected.
			if (c >= 32 && c < 127 && char.IsLetterOrDigit(c)) {
				return true;
			}
			return false;
		}
		internal static bool IsAllowedPasswordChar(char c) {
			if (c >= 32 && c < 127) {
				return true;
			}
			return false;
		}
		internal static int FourCharsToInt(string s) {
			if (string.IsNullOrWhiteSpace(s)) {
				return 0;
			}
			// Null or whitespace-only input already returned 0; otherwise BitConverter reads the
			// first four encoded bytes in machine byte order and throws if fewer than four exist.
			return BitConverter.ToInt32(TextEncoding.GetBytes(s), 0);
		}
		internal static string IntToFourChars(int i) {
			return TextEncoding.GetString(BitConverter.GetBytes(i));
		}
	}
}
