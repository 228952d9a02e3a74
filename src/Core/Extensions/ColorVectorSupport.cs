/*
 * Fits a line through the colours of a 4x4 block, the first step of DXT1 encoding. VectorsCreate
 * gives the line as the block's mean colour and its principal axis (power iteration on the
 * colours' covariance; a zero axis for a flat block). VectorsGetMinMaxColor565 projects the
 * pixels on that line and returns the two extreme points as 565 endpoints. Only opaque pixels
 * (alpha 0x7F and up) count, or every pixel when none is opaque.
 */
using System;
using BELRIRA.Assets.TextureEncoding;
using BELRIRA.Core.Data;

namespace BELRIRA.Core.Extensions
{
	internal static class ColorVectorSupport
	{
		internal static void VectorsCreate(uint[] pixels, out BelriraVector3 color0_v, out BelriraVector3 color1_v)
		{
			bool all = !Array.Exists(pixels, p => p.A() >= 0x7F);
			float n = 0, mr = 0, mg = 0, mb = 0;
			foreach (uint p in pixels)
			{
				if (all || p.A() >= 0x7F)
				{
					n++;
					mr += p.R();
					mg += p.G();
					mb += p.B();
				}
			}
			mr /= n;
			mg /= n;
			mb /= n;
			float rr = 0, rg = 0, rb = 0, gg = 0, gb = 0, bb = 0;
			foreach (uint p in pixels)
			{
				if (all || p.A() >= 0x7F)
				{
					float r = p.R() - mr, g = p.G() - mg, b = p.B() - mb;
					rr += r * r;
					rg += r * g;
					rb += r * b;
					gg += g * g;
					gb += g * b;
					bb += b * b;
				}
			}
			float x = 1, y = 1, z = 1;
			for (int i = 0; i < 8; i++)
			{
				float nx = (rr * x) + (rg * y) + (rb * z);
				float ny = (rg * x) + (gg * y) + (gb * z);
				float nz = (rb * x) + (gb * y) + (bb * z);
				float max = Math.Max(Math.Abs(nx), Math.Max(Math.Abs(ny), Math.Abs(nz)));
				if (max == 0)
				{
					x = y = z = 0;
					break;
				}
				x = nx / max;
				y = ny / max;
				z = nz / max;
			}
			float length = MathF.Sqrt((x * x) + (y * y) + (z * z));
			color0_v = new BelriraVector3(mr, mg, mb);
			color1_v = length == 0 ? new BelriraVector3(0, 0, 0) : new BelriraVector3(x / length, y / length, z / length);
		}

		internal static void VectorsGetMinMaxColor565(uint[] pixels, BelriraVector3 color0_v, BelriraVector3 color1_v, out ColorRgb565 color0, out ColorRgb565 color1)
		{
			bool all = !Array.Exists(pixels, p => p.A() >= 0x7F);
			float min = float.MaxValue, max = float.MinValue;
			foreach (uint p in pixels)
			{
				if (all || p.A() >= 0x7F)
				{
					float t = ((p.R() - color0_v.X) * color1_v.X) + ((p.G() - color0_v.Y) * color1_v.Y) + ((p.B() - color0_v.Z) * color1_v.Z);
					min = Math.Min(min, t);
					max = Math.Max(max, t);
				}
			}
			color0 = To565(color0_v, color1_v, max);
			color1 = To565(color0_v, color1_v, min);
		}

		private static ColorRgb565 To565(BelriraVector3 origin, BelriraVector3 axis, float t)
		{
			return new ColorRgb565(Quantize(origin.X + (axis.X * t), 31), Quantize(origin.Y + (axis.Y * t), 63), Quantize(origin.Z + (axis.Z * t), 31));
		}

		private static int Quantize(float channel, int top) => (int)MathF.Round(Math.Clamp(channel, 0f, 255f) * top / 255f);
	}
}
