/*
 * Moves a local bounding sphere into world space using the world matrix.
 */
using Microsoft.Xna.Framework;
namespace BELRIRA.Core.Utilities {
	internal static class BoundingUtility {
		internal static BoundingSphere CreateWorldBounding(BoundingSphere bounds, Matrix world) {
			return bounds.Transform(world);
		}
	}
}
