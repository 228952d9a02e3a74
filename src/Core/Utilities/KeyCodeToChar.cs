/*
 * Turns a pressed key and its modifier state into the character it types, or '\x0' when it types
 * none. The static constructor fills a shared table once, on first use of the type, with the
 * space, digit, letter and punctuation keys. Register can add entries or replace existing ones at
 * any time. Both Translate overloads look the key up and pick the Ctrl character first, then the
 * Shift character, then the plain one; the event overload also returns '\x0' whenever Alt is held.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Core.Input;

namespace BELRIRA.Core.Utilities
{
	internal static class KeyCodeToChar
	{
		/// <summary>
		/// Maps a virtual key to a normal and shifted character value.
		/// </summary>
		private readonly struct KeyCodeCharTuple
		{
			internal readonly char Char;
			internal readonly char Shifted;
			/// <summary>
			/// No built-in registration passes a Ctrl character, so this is '\x0' for every key the
			/// static constructor adds.
			/// </summary>
			internal readonly char Ctrled;

			internal KeyCodeCharTuple(
				char ch,
				char shifted,
				char ctrled = '\x0')
			{
				this.Char = ch;
				this.Shifted = shifted;
				this.Ctrled = ctrled;
			}
		}

		/// <summary>
		/// Written by Register and read by both Translate overloads.
		/// </summary>
		private static readonly Dictionary<Keys, KeyCodeCharTuple> _Translations = new();

		static KeyCodeToChar()
		{
			// The static constructor, of course, 
			// runs the first time this type is accessed.
			Register(Keys.Space, ' ', ' ');

			Register(Keys.D0, '0', ')');
			Register(Keys.D1, '1', '!');
			Register(Keys.D2, '2', '@');
			Register(Keys.D3, '3', '#');
			Register(Keys.D4, '4', '$');
			Register(Keys.D5, '5', '%');
			Register(Keys.D6, '6', '^');
			Register(Keys.D7, '7', '&');
			Register(Keys.D8, '8', '*');
			Register(Keys.D9, '9', '(');

			Register(Keys.A, 'a', 'A');
			Register(Keys.B, 'b', 'B');
			Register(Keys.C, 'c', 'C');
			Register(Keys.D, 'd', 'D');
			Register(Keys.E, 'e', 'E');
			Register(Keys.F, 'f', 'F');
			Register(Keys.G, 'g', 'G');
			Register(Keys.H, 'h', 'H');
			Register(Keys.I, 'i', 'I');
			Register(Keys.J, 'j', 'J');
			Register(Keys.K, 'k', 'K');
			Register(Keys.L, 'l', 'L');
			Register(Keys.M, 'm', 'M');
			Register(Keys.N, 'n', 'N');
			Register(Keys.O, 'o', 'O');
			Register(Keys.P, 'p', 'P');
			Register(Keys.Q, 'q', 'Q');
			Register(Keys.R, 'r', 'R');
			Register(Keys.S, 's', 'S');
			Register(Keys.T, 't', 'T');
			Register(Keys.U, 'u', 'U');
			Register(Keys.V, 'v', 'V');
			Register(Keys.W, 'w', 'W');
			Register(Keys.X, 'x', 'X');
			Register(Keys.Y, 'y', 'Y');
			Register(Keys.Z, 'z', 'Z');

			Register(Keys.OemMinus, '-', '_');
			Register(Keys.OemPlus, '=', '+');
			Register(Keys.OemOpenBrackets, '[', '{');
			Register(Keys.OemCloseBrackets, ']', '}');
			Register(Keys.OemQuotes, '\'', '"');
			Register(Keys.OemTilde, '`', '~');
			Register(Keys.OemComma, ',', '<');
			Register(Keys.OemPeriod, '.', '>');
			Register(Keys.OemQuestion, '/', '?');
			Register(Keys.OemBackslash, '\\', '|');
			Register(Keys.OemPipe, '\\', '|');
			Register(Keys.OemSemicolon, ';', ':');
		}

		internal static void Register(
			Keys key,
			char ch,
			char shifted,
			char ctrled = '\x0')
		{
			KeyCodeCharTuple tuple = new KeyCodeCharTuple(ch, shifted, ctrled);

			// The indexer assignment replaces an entry for a key that is already registered,
			// instead of throwing on the duplicate.
			_Translations[key] = tuple;
		}

		internal static char Translate(InputEventKeyboard e)
		{
			// Alt is checked before the table lookup, so Alt with any key, registered or not,
			// types nothing.
			if (e.Alt)
			{
				return '\x0';
			}
			else if (true == _Translations.TryGetValue(e.KeyCode, out KeyCodeCharTuple xlate))
			{
				// Control wins over Shift, so Ctrl+Shift+A returns the Ctrl character, which is
				// '\x0' for the built-in keys.
				if (e.Control)
				{
					return xlate.Ctrled;
				}
				if (e.Shift)
				{
					return xlate.Shifted;
				}
				else
				{
					return xlate.Char;
				}
			}
			else
			{
				// Keys missing from the table, such as arrows or function keys, yield '\x0' as a
				// "no character" signal.
				return '\x0';
			}
		}

		internal static char Translate(
			Keys key,
			bool isShifted,
			bool isCtrled)
		{
			if (true == _Translations.TryGetValue(key, out KeyCodeCharTuple xlate))
			{
				// This uses the same Ctrl, then Shift, then plain order as the event overload, but
				// it has no Alt check.
				if (isCtrled)
				{
					return xlate.Ctrled;
				}
				if (isShifted)
				{
					return xlate.Shifted;
				}
				else
				{
					return xlate.Char;
				}
			}
			else
			{
				return '\x0';
			}
		}
	}
}
