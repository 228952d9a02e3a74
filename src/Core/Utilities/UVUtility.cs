/*
 * Sets the texture coordinates of four-vertex quads, where index 0 is the (x0, y0) corner, 1 is
 * (x1, y0), 2 is (x0, y1) and 3 is (x1, y1). The rectangle overloads divide pixel edges by the
 * texture's local size. They can also pull each edge in by half a texel and crop by a fraction,
 * all through the Vector4 overload taking texw and texh. The flip methods then swap finished UVs
 * between corners.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Display;

namespace BELRIRA.Core.Utilities
{
	internal static class UVUtility
	{
		internal static void DoQuad(VxData[] vs, IBelriraTexture texture)
		{
			// LocalUV is used as is, with X,Y as the first corner and Z,W as the opposite corner.
			vs[0].UV = new Vector2(texture.LocalUV.X, texture.LocalUV.Y);
			vs[1].UV = new Vector2(texture.LocalUV.Z, texture.LocalUV.Y);
			vs[2].UV = new Vector2(texture.LocalUV.X, texture.LocalUV.W);
			vs[3].UV = new Vector2(texture.LocalUV.Z, texture.LocalUV.W);
		}

		internal static void DoQuad(
			VxData[] vs,
			Vector4 uv,
			IBelriraTexture texture,
			bool doTexels = false,
			float xoffset = float.NaN,
			float yoffset = float.NaN)
		{
			DoQuad(
				vs,
				uv.X,
				uv.Y,
				uv.Z,
				uv.W,
				texture,
				doTexels,
				xoffset,
				yoffset);
		}

		internal static void DoQuad(
			VxData[] vs,
			float x0,
			float y0,
			float x1,
			float y1,
			IBelriraTexture texture,
			bool doTexels = false,
			float xoffset = float.NaN,
			float yoffset = float.NaN)
		{
			Vector4 xlate = DoQuad(x0, y0, x1, y1, texture, doTexels, xoffset, yoffset);

			vs[0].UV = new Vector2(xlate.X, xlate.Y);
			vs[1].UV = new Vector2(xlate.Z, xlate.Y);
			vs[2].UV = new Vector2(xlate.X, xlate.W);
			vs[3].UV = new Vector2(xlate.Z, xlate.W);
		}

		internal static Vector4 DoQuad(
			float x0,
			float y0,
			float x1,
			float y1,
			int texw,
			int texh,
			bool doTexels = false,
			float xoffset = float.NaN,
			float yoffset = float.NaN)
		{
			// Exactly (0, 0, 1, 1) is returned unchanged and skips both the half-texel inset and
			// the offsets.
			if (x0 == 0 && y0 == 0 && x1 == 1 && y1 == 1)
			{
				return new Vector4(x0, y0, x1, y1);
			}

			// Example: x0 0 and x1 32 on a 64-wide texture with doTexels give 0.5/64 ≈ 0.0078 and
			// 31.5/64 ≈ 0.4922.
			float texoffset = doTexels ? 0.5f : 0;

			// [0 - tw]
			x0 = (x0 + texoffset) / (float)texw; // [0 - 1]
			x1 = (x1 - texoffset) / (float)texw; // [0 - 1], flipped by nature of math
			y0 = (y0 + texoffset) / (float)texh; // [0 - 1]
			y1 = (y1 - texoffset) / (float)texh; // [0 - 1], flipped by nature of math

			float w = (x1 - x0);
			float h = (y1 - y0);

			// Offset the incoming values when specified
			if (!float.IsNaN(xoffset) && xoffset != 0)
			{
				// -1.0 % => -1.0 * w
				// +1.0 % => 0

				if (xoffset < 0)
				{
					// A negative offset moves the near edge inward by that fraction of the size
					// and keeps the far edge in place. With x0 0, w 0.5 and xoffset -0.25, x0
					// becomes 0.125 and w becomes 0.375, so the right edge stays at 0.5.
					x0 += -xoffset * w;
					w += xoffset * w;
				}
				else // > 0
				{
					// A positive offset keeps x0 and pulls the far edge in. With w 0.5 and xoffset
					// 0.25, the right edge becomes 0.375.
					w -= xoffset * w;
				}
			}

			if (!float.IsNaN(yoffset) && yoffset != 0)
			{
				// -1.0 % => -1.0 * h
				// +1.0 % => 0
				if (yoffset < 0)
				{
					y0 += -yoffset * h;
					h += yoffset * h;
				}
				else
				{
					h -= yoffset * h;
				}
			}

			// The result holds corners (x0, y0, x1, y1), not a width and height.
			return new Vector4(x0, y0, x0 + w, y0 + h);
		}

		internal static Vector4 DoQuad(
			float x0,
			float y0,
			float x1,
			float y1,
			IBelriraTexture texture,
			bool doTexels = false,
			float xoffset = float.NaN,
			float yoffset = float.NaN)
		{
			// With a null texture both divisors are 1, so the input is treated as already
			// normalized.
			return DoQuad(
				x0,
				y0,
				x1,
				y1,
				texture != null ? texture.LocalWidth : 1,
				texture != null ? texture.LocalHeight : 1,
				doTexels,
				xoffset,
				yoffset);
		}

		internal static void FlipXY(VxData[] vs)
		{
			// Doing both flips maps corner 0 to 3 and corner 1 to 2, which turns the image half a
			// turn.
			FlipX(vs);
			FlipY(vs);
		}

		internal static void FlipX(VxData[] vs)
		{
			// Exchange the upper two points
			Vector2 temp = vs[0].UV;
			vs[0].UV = vs[1].UV;
			vs[1].UV = temp;

			// Exchange the lower two points
			temp = vs[2].UV;
			vs[2].UV = vs[3].UV;
			vs[3].UV = temp;
		}

		internal static void FlipY(VxData[] vs)
		{
			// Exchange the left two points
			Vector2 temp = vs[0].UV;
			vs[0].UV = vs[2].UV;
			vs[2].UV = temp;

			// Exchange the right two points
			temp = vs[1].UV;
			vs[1].UV = vs[3].UV;
			vs[3].UV = temp;
		}
	}
}
