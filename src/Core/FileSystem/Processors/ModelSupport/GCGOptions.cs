/*
 * Model import options as bit flags: flip either UV axis, draw faces two-sided, or build collision
 * from geometry; None sets no flag.
 */
using System;

namespace BELRIRA.Core.FileSystem.Processors.ModelSupport
{
	[Flags]
	internal enum GcgOptions
	{
		None = 0x00,
		FlipUVX = 0x01,
		FlipUVY = 0x02,
		TwoSided = 0x04,
		CreateCollisionFromGeometry = 0x08
	}
}
