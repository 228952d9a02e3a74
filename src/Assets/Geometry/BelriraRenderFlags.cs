/*
 * Render flags for geometry, one bit each, so a model may carry several at once.
 */
using System;

namespace BELRIRA.Assets.Geometry
{
	[Flags]
	internal enum BelriraRenderFlags
	{
		None = 0,
		TwoSided = 1 << 0,
		IsGroupModelParent = 1 << 1,
		IsExterior = 1 << 2,
		IsInterior = 1 << 3,
		IsTransparent = 1 << 4
	}
}
