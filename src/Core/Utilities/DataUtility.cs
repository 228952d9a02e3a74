/*
 * Writes per-vertex data for four-vertex quads: Data.X and Data.Y hold corner offsets, Data.Z
 * holds either a draw offset or a palette index, and Data.W holds a depth offset. Call
 * SetBillboardXY first, because rotate and skew adjust the offsets it wrote. SetDrawOffsetZ and
 * SetPaletteZ share Z, so the later call wins.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Display;
namespace BELRIRA.Core.Utilities {
	internal static class DataUtility {
		internal static void SetBillboardXY(VxData[] v, float scale, float x, float y, float w, float h, bool flip) {
			// Offsets use doubled zoom: with scale 1, x -8, y -16, w 16 and h 16 the corners run
			// from (-16, -32) to (16, 0); flip swaps the left and right columns.
			var z = scale*2f;
			if (flip) {
				v[1].Data.X = x*z;
				v[1].Data.Y = y*z;
				v[0].Data.X = (x + w)*z;
				v[0].Data.Y = y*z;
				v[3].Data.X = x*z;
				v[3].Data.Y = (y + h)*z;
				v[2].Data.X = (x + w)*z;
				v[2].Data.Y = (y + h)*z;
			} else {
				v[0].Data.X = x*z;
				v[0].Data.Y = y*z;
				v[1].Data.X = (x + w)*z;
				v[1].Data.Y = y*z;
				v[2].Data.X = x*z;
				v[2].Data.Y = (y + h)*z;
				v[3].Data.X = (x + w)*z;
				v[3].Data.Y = (y + h)*z;
			}
		}
		internal static void SetBillboardRotateXY(VxData[] v, float zoom, float x, float y, float r) {
			// Rotates each corner by r radians about the pivot (x, y), scaled like the offsets;
			// with r = π/2 and pivot 0, corner (1, 0) becomes (0, 1).
			x *= zoom*2f;
			y *= zoom*2f;
			var c = Math.Cos(r);
			var s = Math.Sin(r);
			for (var i = 0; i < v.Length; i++) {
				var left = c * (v[i].Data.X - x);
				var right = s * (v[i].Data.Y - y);
				var down = s * (v[i].Data.X - x);
				var up = c * (v[i].Data.Y - y);
				v[i].Data = new Vector4(
					(float)(left - right + x),
					(float)(down + up + y),
					v[i].Data.Z,
					v[i].Data.W
				);
			}
		}
		internal static void SetBillboardSkewXY(VxData[] v, float skewTop, float skewBtm) {
			v[0].Data.X += skewTop;
			v[1].Data.X += skewTop;
			v[2].Data.X += skewBtm;
			v[3].Data.X += skewBtm;
		}
		internal static void SetDrawOffsetZ(VxData[] v, float offset) {
			v[0].Data.Z = v[1].Data.Z = v[2].Data.Z = v[3].Data.Z = offset;
		}
		internal static void SetDepthOffsetW(VxData[] v, float offset) {
			v[0].Data.W = v[1].Data.W = v[2].Data.W = v[3].Data.W = offset;
		}
		internal static void SetPaletteZ(VxData[] v, int palette) {
			v[0].Data.Z = v[1].Data.Z = v[2].Data.Z = v[3].Data.Z = palette;
		}
		internal static Vector4 MakePaletteZ(int palette) {
			return new Vector4(0, 0, palette, 0);
		}
	}
}
