/*
 * Sets the corner offsets of a four-vertex quad, unflipped, through DataUtility.
 */
using BELRIRA.Core.Display;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.Extensions
{
	internal static class VxDataEx
	{
		internal static void SetBillboardXY(this VxData[] quad, float zoom, float x, float y, float w, float h)
		{
			DataUtility.SetBillboardXY(quad, zoom, x, y, w, h, false);
		}
	}
}
