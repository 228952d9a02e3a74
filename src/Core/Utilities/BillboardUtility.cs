/*
 * Builds a four-vertex sprite quad whose corners share position and hue, taking corner offsets and
 * depth from DataUtility and texture coordinates from uv or the texture.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Display;
namespace BELRIRA.Core.Utilities {
	internal static class BillboardUtility {
		public static VxData[] CreateBillboard(Vector3 p, float zoom, float bx, float by, float bw, float bh, bool bflip, IBelriraTexture texture, Color hue, Vector4? uv = null, float? depthOffsetW = null) {
			var vd = new VxData[4];
			vd[0].Position = vd[1].Position = vd[2].Position = vd[3].Position = p;
			vd[0].Hue = vd[1].Hue = vd[2].Hue = vd[3].Hue = hue;
			DataUtility.SetBillboardXY(vd, zoom, bx, by, bw, bh, bflip);
			DataUtility.SetDepthOffsetW(vd, depthOffsetW.HasValue ? depthOffsetW.Value : 0);
			// X and Z give left and right U, Y and W top and bottom V, with corner 0 at (x, y)
			// through 3 at (x + w, y + h); flipping swaps positions, not UVs, which mirrors the
			// image.
			uv = (uv != null) ? uv : texture.LocalUV;
			vd[0].UV = new Vector2(uv.Value.X, uv.Value.Y);
			vd[1].UV = new Vector2(uv.Value.Z, uv.Value.Y);
			vd[2].UV = new Vector2(uv.Value.X, uv.Value.W);
			vd[3].UV = new Vector2(uv.Value.Z, uv.Value.W);
			return vd;
		}
	}
}
