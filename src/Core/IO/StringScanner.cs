/*
 * Walks a byte array as ASCII text with one cursor, and builds line, identifier, number and float
 * matching on top of Peek, Advance and Match. Single-character matchers consume only on success.
 * Match(string) and MatchFloat rewind to where they started if any part fails, and MatchIdentifier
 * consumes nothing when its first character is rejected. At the end of the data Peek returns '\0',
 * which no matcher accepts, so loops stop there without their own bounds checks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BELRIRA.Core.IO
{
	/// <summary>
	/// Reads ASCII formatted files, for use by the CSV parser and ODF parser
	/// </summary>
	internal class StringScanner
	{
		/// <summary>
		/// The data that we are scanning over. No copy is made
		/// </summary>
		private readonly byte[] _Data;

		/// <summary>
		/// The current position of the scanner
		/// </summary>
		private int _Index;

		/// <summary>
		/// Is the scanner at the end of the data
		/// </summary>
		internal bool IsAtEnd => _Index >= _Data.Length;

		/// <summary>
		/// Gets and sets the current index of the scanner
		/// </summary>
		internal int Index
		{
			get { return _Index; }
			set
			{
				// Out-of-range positions are clamped rather than rejected. For example, -3 becomes
				// 0 and Length + 5 becomes Length, which is the IsAtEnd position.
				if (value < 0) value = 0;
				if (value > _Data.Length) value = _Data.Length;

				_Index = value;
			}
		}

		/// <summary>
		/// Takes a substring from the current data. Does not change the scanner's position
		/// </summary>
		/// <param name="start">The start position of the substring</param>
		/// <param name="length">The length of the substring</param>
		/// <returns></returns>
		internal string Substring(int start, int length) => Encoding.ASCII.GetString(_Data, start, length);

		/// <summary>
		/// Inititalise the scanner from binary data
		/// </summary>
		/// <param name="data"></param>
		internal StringScanner(byte[] data)
		{
			// The caller's array is shared, so later writes to it are seen by the scanner.
			_Data = data;
			_Index = 0;
		}

		/// <summary>
		/// Initialise the scanner from a piece of text
		/// </summary>
		/// <param name="data"></param>
		internal StringScanner(string data)
		{
			// Encoding.ASCII turns every non-ASCII character into '?', so each character becomes
			// exactly one byte and byte positions equal character offsets.
			_Data = Encoding.ASCII.GetBytes(data);
			_Index = 0;
		}

		/// <summary>
		/// Return the next character in the data
		/// </summary>
		/// <returns></returns>
		protected char Peek() { if (IsAtEnd) return '\0'; return (char)_Data[_Index]; }

		/// <summary>
		/// Take a character from the data and return
		/// </summary>
		/// <returns></returns>
		internal char Advance() { _Index++; return (char)_Data[_Index - 1]; }

		/// <summary>
		/// Take a substring from the data and return
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		internal string Advance(int length)
		{
			// The length is cut to what remains. With 10 bytes, the cursor at 7 and a length of 5,
			// only 3 bytes are read and the cursor ends at 10.
			if (_Index + length >= _Data.Length)
				length = _Data.Length - _Index;

			var s = Encoding.ASCII.GetString(_Data, _Index, length);
			_Index += length;
			return s;
		}

		/// <summary>
		/// Consume any of the specified characters
		/// </summary>
		/// <param name="whitespace"></param>
		internal void ConsumeWhitespaceAndEOL(params char[] whitespace)
		{
			// An empty argument list selects the default set of space, tab, CR and LF.
			if (whitespace.Length == 0)
				whitespace = WhiteSpaceAndEOL;

			bool matched;

			// Each pass consumes at most one character and then restarts from the first candidate,
			// so the loop ends at the first character that is in none of the set.
			do
			{
				matched = false;
				for (var i = 0; i < whitespace.Length; i++)
				{
					if (Match(whitespace[i]))
					{
						matched = true;
						break;
					}
				}
			} while (matched);
		}

		/// <summary>
		/// Consume any of the specified characters
		/// </summary>
		/// <param name="whitespace"></param>
		internal void ConsumeWhitespace(params char[] whitespace)
		{
			// Unlike ConsumeWhitespaceAndEOL, the default set here is only space and tab, so a
			// line end stops the scan.
			if (whitespace.Length == 0)
				whitespace = WhiteSpace;

			bool matched;

			do
			{
				matched = false;
				for (var i = 0; i < whitespace.Length; i++)
				{
					if (Match(whitespace[i]))
					{
						matched = true;
						break;
					}
				}
			} while (matched);
		}

		/// <summary>
		/// Take a line from the data and return
		/// </summary>
		internal string ConsumeLine()
		{
			// Worked example for "ab\r\ncd" from 0: 'a' and 'b' don't match, the '\r' is consumed
			// and leaves the cursor at 3, and the result length is 3 - 0 - 1 = 2, giving "ab". The
			// '\n' is still unread, so a following MatchEOL is needed to reach "cd".
			int s = _Index;

			// Go until we find the start of an EOL. This may be half through an actual EOL,
			// which is why we MatchOnlyOne
			while (!MatchEOL(true))
			{
				// If we ever get to the end then we've matched the entirety of the line
				if (IsAtEnd)
					return Encoding.ASCII.GetString(_Data, s, _Index - s);

				// The cursor moves only after a failed EOL check, so line content is passed over
				// one byte at a time.
				_Index++;
			}

			// Because the peek in the while loop may have already got to the start of 
			// an EOL we need to subtract one to get the real end of the line.
			// We don't use IsAtEnd because we want leave the whole lot alone if there is just an EOL
			return Encoding.ASCII.GetString(_Data, s, (_Index - s) - 1);
		}

		/// <summary>
		/// Match an identifier as defined by the callee.
		/// An identifier must be 1 character
		/// </summary>
		/// <param name="value"></param>
		/// <param name="allowdigits"></param>
		/// <param name="allowunderscore"></param>
		/// <returns></returns>
		internal bool MatchIdentifier(out string value, bool allowdigits = true, bool allowunderscore = true)
		{
			// The first character must be a letter, or an underscore when allowed. Later
			// characters may also be digits when allowdigits is set, so "hp_max2=" yields
			// "hp_max2" and stops on '='.
			value = null;

			int s = _Index;
			char c;
			// If the cursor is already at the end the loop never runs, and the method returns true
			// with an empty value.
			while (_Index < _Data.Length)
			{
				c = Peek();

				// First letter cannot be a digit
				if (s == _Index)
				{
					if (allowunderscore && c == '_' || IsAlpha(c))
						Advance();
					else
						return false;
				}
				else
				{
					if ((allowunderscore && c == '_') || (allowdigits && IsDigit(c)) || IsAlpha(c))
						Advance();
					else
						break;
				}
			}

			value = Encoding.ASCII.GetString(_Data, s, _Index - s);
			return true;
		}

		/// <summary>
		/// Exactly match a specified character
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		internal bool Match(char c)
		{
			// Peek gives '\0' at the end, so matching any other character there fails without
			// reading past the array.
			if (Peek() == c)
			{
				Advance();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Exactly match a string
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		internal bool Match(string s)
		{
			// The start is saved so that a partial match, such as "0y" against "0x", can put back
			// the '0' it consumed.
			var index = _Index;

			for (int i = 0; i < s.Length; i++)
			{
				if (!Match(s[i]))
				{
					_Index = index;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Matches all end of lines, which could be CR, LF, CRLF, LFCR, RLRLRL, LRLRLR etc.
		/// End of line characters are defined by the ODF format
		/// </summary>
        /// <param name="matchOnlyOne">Match only the first EOL character it sees. Useful if there may not be a trailing EOL for which this expects to be 
        /// positioned at the start of another new EOL</param>
		/// <returns></returns>
		internal bool MatchEOL(bool matchOnlyOne = false)
		{
			// Consumes a whole run of CR and LF in any order and count, so "\r\n\r\n" is taken in
			// one call and the blank line goes with it. With matchOnlyOne it returns right after
			// the first CR or LF.
			var matched = false;
			bool matchedOne;

            // This could be done with a regexp, but trying to keep this as fast as possible since there will be a lot
            // of EOLs
			do
			{
				matchedOne = false;
				for (int i = 0; i < EOL.Length; i++)
				{
					if (Match(EOL[i]))
					{
						if (matchOnlyOne)
							return true;

						matched = true;
						matchedOne = true;
						break;
					}
				}
			} while (matchedOne);

			// False only when the next character is neither CR nor LF.
			return matched;
		}

		/// <summary>
		/// Match any digit
		/// </summary>
		/// <param name="c"></param>
		/// <param name="allowHex"></param>
		/// <returns></returns>
		internal bool MatchDigit(out char c, bool allowHex = false)
		{
			c = Peek();

			// With allowHex, a-f and A-F count as digits too. MatchNumber re-reads the bytes
			// rather than using c.
			if (c >= '0' && c <= '9' || (allowHex && (c >= 'a' && c <= 'f' || c >= 'A' && c <= 'F')))
			{
				Advance();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Match a integer number
		/// </summary>
		/// <param name="value"></param>
		/// <param name="allowHex"></param>
		/// <returns></returns>
		internal bool MatchNumber(out int value, bool allowHex = false)
		{
			// "0x" is tried only when hex is allowed, and a leading '-' only for decimal, so hex
			// values are never negative.
			bool hex = allowHex && Match("0x");
			bool neg = !hex && Match("-");
			value = 0;
			int s = _Index;

			char c;
			while (MatchDigit(out c, hex))
			{

			}

			// No digits after the optional prefix means no number.
			if (s == _Index)
				return false;

			// Digits are summed from the rightmost one with a growing place value n. For "0x1F",
			// 'F' gives (70 - 55) * 1 = 15 and '1' gives (49 - 48) * 16 = 16, for 31. For decimal
			// "-42", 2 * 1 + 4 * 10 = 42, which is then negated.
			int n = 1;
			for (var i = _Index - 1; i >= s; i--)
			{
				if (hex)
				{
					// Upper-casing lets a-f and A-F share one formula, in which subtracting 55
					// maps 'A' (65) to 10.
					var u = Char.ToUpperInvariant((char)_Data[i]);
					if (IsHexChar(u))
					{
						value += (u - 55) * n;
					}
					else
					{
						value += (_Data[i] - 48) * n;
					}
				}
				else
				{
					value += (_Data[i] - 48) * n;
				}
				n *= (hex ? 16 : 10);
			}

			if (neg)
				value *= -1;

			return true;
		}


		/// <summary>
		/// Match a floating point number, in fixed point 0.00 representation (eg. exponentiation formats are not supported)
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		internal bool MatchFloat(out float value)
		{
			var s = _Index;
			value = 0;

			// Only digits, a point, then digits are accepted, so "1.5" and "-0.25" match but "1."
			// and ".5" don't; any failure rewinds to the start.
			if (!MatchNumber(out int _whole))
			{
				_Index = s;
				return false;
			}

			if (!Match('.'))
			{
				_Index = s;
				return false;
			}

			if (Peek() == '-' || !MatchNumber(out int _decimal))
			{
				_Index = s;
				return false;
			}

            // The two integers only confirm the shape. The value comes from parsing the whole
            // matched span with the invariant culture, so '.' is always the decimal separator
            // whatever the machine's locale.
            var str = Encoding.ASCII.GetString(_Data, s, _Index - s);
			value = float.Parse(str, CultureInfo.InvariantCulture);
			return true;
		}

		/// <summary>
		/// Returns c is an ASCII alphabetic character
		/// </summary>
		/// <returns>True if c is alphabetic</returns>
		protected bool IsAlpha(char c) { return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'); }

		/// <summary>
		/// Returns c is an ASCII alphabetic character, or underscore
		/// </summary>
		/// <returns>True if c is alphabetic or an underscore</returns>
		protected bool IsAlphaOrUnderscore(char c) { return IsAlpha(c) || c == '_'; }

		/// <summary>
		/// Returns true if c is an ASCII alphabetic character, underscore or digit
		/// </summary>
		/// <returns>True if c is alphabetic, an underscore or a digit</returns>
		protected bool IsAlphaUnderscoreOrNumeric(char c) { return IsAlphaOrUnderscore(c) || IsDigit(c); }

		/// <summary>
		/// Returns true if c is an ASCII digit
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		protected bool IsDigit(char c, bool allowHex = false) { return (c >= '0' && c <= '9') || (allowHex && IsHexChar(c)); }

		/// <summary>
		/// Returns true if c is one of a-f or A-F
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		protected bool IsHexChar(char c) { return (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }

		/// <summary>
		/// Only CR and LF count as line-end characters, and MatchEOL tries them in this order.
		/// </summary>
		private static readonly char[] EOL = new char[] { '\r', '\n' };
		private static readonly char[] WhiteSpace = new char[] { ' ', '\t' };
		private static readonly char[] WhiteSpaceAndEOL = new char[] { ' ', '\t', '\r', '\n' };
	}

}
