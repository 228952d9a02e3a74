/*
 * Colour arithmetic. Packed pixels are uints laid out as XNA's Color.PackedValue: red in the low
 * byte, then green, blue, and alpha in the high byte; R(), G(), B() and A() read one channel.
 * The DXT1 helpers build a block's palette (endpoints interpolated by halves or thirds), pick the
 * palette entry nearest a pixel by weighted squared distance of channels scaled to 0..1
 * (transparent pixels, alpha below 0x7F, only match transparent entries) and step 565 endpoints
 * for the encoder's search. The Color extensions shade a hue: MultiplyHue scales red, green and
 * blue; ScreenHue screens them with a grey of the given level (lighter, washed out);
 * ContrastColor gives black or white, whichever reads on the colour.
 */
using System;
using BELRIRA.Assets.TextureEncoding;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Extensions
{
	internal static class ColorSupport
	{
		internal static byte R(this uint pixel) => (byte)pixel;

		internal static byte G(this uint pixel) => (byte)(pixel >> 8);

		internal static byte B(this uint pixel) => (byte)(pixel >> 16);

		internal static byte A(this uint pixel) => (byte)(pixel >> 24);

		internal static Color MultiplyHue(this Color hue, float factor)
		{
			return new Color((int)(hue.R * factor), (int)(hue.G * factor), (int)(hue.B * factor), (int)hue.A);
		}

		internal static Color ScreenHue(this Color hue, float level)
		{
			return new Color(Screen(hue.R, level), Screen(hue.G, level), Screen(hue.B, level), (int)hue.A);
		}

		private static int Screen(byte channel, float level) => (int)(255 - (255 - channel) * (1f - level));

		internal static Color ContrastColor(this Color background)
		{
			return (background.R * 0.299f) + (background.G * 0.587f) + (background.B * 0.114f) >= 128f ? Color.Black : Color.White;
		}

		internal static uint InterpolateHalf(uint color0, uint color1) => Interpolate(color0, color1, 1, 2);

		/// <summary>
		/// The colour <paramref name="thirds"/> thirds of the way from color0 to color1.
		/// </summary>
		internal static uint InterpolateThird(uint color0, uint color1, int thirds) => Interpolate(color0, color1, thirds, 3);

		private static uint Interpolate(uint color0, uint color1, int part, int whole)
		{
			uint r = (uint)((color0.R() * (whole - part) + color1.R() * part) / whole);
			uint g = (uint)((color0.G() * (whole - part) + color1.G() * part) / whole);
			uint b = (uint)((color0.B() * (whole - part) + color1.B() * part) / whole);
			return 0xFF000000 | (b << 16) | (g << 8) | r;
		}

		/// <summary>
		/// Index of the colour nearest the pixel.
		/// </summary>
		internal static int ChooseClosestColor4_DXT(uint[] colors, uint pixel, float rWeight, float gWeight, float bWeight, out float closestDist)
		{
			bool transparent = pixel.A() < 0x7F;
			int closest = 0;
			closestDist = float.MaxValue;
			for (int i = 0; i < colors.Length; i++)
			{
				uint color = colors[i];
				if ((color.A() < 0x7F) != transparent)
				{
					continue;
				}
				float dr = (pixel.R() - color.R()) / 255f;
				float dg = (pixel.G() - color.G()) / 255f;
				float db = (pixel.B() - color.B()) / 255f;
				float dist = transparent ? 0f : (rWeight * dr * dr) + (gWeight * dg * dg) + (bWeight * db * db);
				if (dist < closestDist)
				{
					closestDist = dist;
					closest = i;
				}
			}
			return closest;
		}

		/// <summary>
		/// Variation v (0 to 47) of a pair of endpoints: v / 16 moves color0, color1, or both apart;
		/// in v % 16 the bit 8 makes the step negative and the bits 1, 2, 4 pick red, green, blue
		/// (none: all three by two steps).
		/// </summary>
		internal static void Variate565(ColorRgb565 color0, ColorRgb565 color1, int v, out ColorRgb565 x_color0, out ColorRgb565 x_color1)
		{
			int step = v % 16;
			int sign = (step & 8) != 0 ? -1 : 1;
			int mask = step & 7;
			int amount = sign * (mask == 0 ? 2 : 1);
			if (mask == 0)
			{
				mask = 7;
			}
			int dr = (mask & 1) != 0 ? amount : 0;
			int dg = (mask & 2) != 0 ? amount : 0;
			int db = (mask & 4) != 0 ? amount : 0;
			x_color0 = v / 16 != 1 ? Shift(color0, dr, dg, db) : color0;
			x_color1 = v / 16 == 1 ? Shift(color1, dr, dg, db) : v / 16 == 2 ? Shift(color1, -dr, -dg, -db) : color1;
		}

		private static ColorRgb565 Shift(ColorRgb565 color, int dr, int dg, int db)
		{
			return new ColorRgb565(Math.Clamp(color.R5 + dr, 0, 31), Math.Clamp(color.G6 + dg, 0, 63), Math.Clamp(color.B5 + db, 0, 31));
		}
	}
}
