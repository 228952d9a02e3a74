/*
 * Converts colours to and from names, hex strings and packed ints, and blends two colours channel
 * by channel. InterpolateOverTime feeds a factor from Tweens into Interpolate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace BELRIRA.Core.Utilities {
	/// <summary>
	/// Provides hue manipulation utility.
	/// </summary>
	public class HueUtility {
		private static readonly Dictionary<string, Color> ColorTable = new Dictionary<string, Color> {
			{"white", Color.White}, 
			{"red", Color.Red},
			{"blue", Color.Blue},
			{"green", Color.Green},
			{"orange", Color.Orange},
			{"yellow", Color.Yellow}
		};
		internal static Color Interpolate(Color c0, Color c1, float v) {
			// v is clamped to 0..1 and each channel truncates toward zero, so red from 0 to 255 at
			// 0.5 gives 127; alpha is dropped and the result is opaque.
			v = MathHelper.Clamp(v, 0, 1);
			var r = c0.R + (int)((c1.R - c0.R)*v);
			var g = c0.G + (int)((c1.G - c0.G)*v);
			var b = c0.B + (int)((c1.B - c0.B)*v);
			return new Color(r, g, b);
		}
		internal static Color InterpolateOverTime(Color c0, Color c1, float period) {
			var v = Tweens.GameTime_LinearInOut(period);
			return Interpolate(c0, c1, v);
		}
		internal static uint UintFromColor(Color color) {
			// Packs alpha, blue, green and red from high byte to low, so opaque red becomes
			// 0xFF0000FF.
			return (uint)color.A<<24 | (uint)color.B<<16 | (uint)color.G<<8 | (uint)color.R;
		}
		internal static Color? ColorFromName(string color) {
			// Lowercasing makes "RED" match; unknown names return null, and a null argument throws
			// on ToLower.
			if (!ColorTable.TryGetValue(color.ToLower(), out var value)) {
				return null;
			}
			return value;
		}
		internal static Color ColorFromHexString(string hex) {
			var c = hex.Length;
			// Reads lengths 6 (RRGGBB), 3 (RGB with each digit doubled, so "f80" gives ff, 88, 00)
			// and 8 (AARRGGBB, alpha first); any other length, including one with a leading '#',
			// yields Black.
			if (c == 6) {
				var ms = (HexDigitToByte(hex[0]) << 4) + HexDigitToByte(hex[1]);
				var gs = (HexDigitToByte(hex[2]) << 4) + HexDigitToByte(hex[3]);
				var bs = (HexDigitToByte(hex[4]) << 4) + HexDigitToByte(hex[5]);
				return new Color(ms, gs, bs);
			} else if (c == 3) {
				var ms = (HexDigitToByte(hex[0]) << 4) + HexDigitToByte(hex[0]);
				var gs = (HexDigitToByte(hex[1]) << 4) + HexDigitToByte(hex[1]);
				var bs = (HexDigitToByte(hex[2]) << 4) + HexDigitToByte(hex[2]);
				return new Color(ms, gs, bs);
			} else if (c == 8) {
				var ma = (HexDigitToByte(hex[0]) << 4) + HexDigitToByte(hex[1]);
				var ms = (HexDigitToByte(hex[2]) << 4) + HexDigitToByte(hex[3]);
				var gs = (HexDigitToByte(hex[4]) << 4) + HexDigitToByte(hex[5]);
				var bs = (HexDigitToByte(hex[6]) << 4) + HexDigitToByte(hex[7]);
				return new Color(ms, gs, bs, ma);
			}
			return Color.Black;
		}
		private static byte HexDigitToByte(char c) {
			switch (c) {
			case '0': return 0x0;
			case '1': return 0x1;
			case '2': return 0x2;
			case '3': return 0x3;
			case '4': return 0x4;
			case '5': return 0x5;
			case '6': return 0x6;
			case '7': return 0x7;
			case '8': return 0x8;
			case '9': return 0x9;
			case 'A': case 'a': return 0xA;
			case 'B': case 'b': return 0xB;
			case 'C': case 'c': return 0xC;
			case 'D': case 'd': return 0xD;
			case 'E': case 'e': return 0xE;
			case 'F': case 'f': return 0xF;
			}
			// Any non-hex character reads as 0, so "zz" decodes to a zero channel rather than
			// failing.
			return 0x0;
		}
	}
}
