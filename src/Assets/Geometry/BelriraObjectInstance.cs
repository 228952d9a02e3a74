/*
 * Holds one placed object with its model, world matrix, bounds and selection data. The constructor
 * is private, so instances come only from Create. Every property has a private setter, so the
 * values are fixed once built.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Assets.Geometry
{
	public class BelriraObjectInstance
	{
		internal BelriraObject Object { get; private set; }
		internal Matrix World { get; private set; }
		internal BoundingSphere Bounds { get; private set; }
		internal long UniqueID { get; private set; }
		internal float MouseHitOffset { get; private set; }
		internal bool AllowSelection { get; private set; }
		internal object Tag { get; private set; }
		internal bool IsBillboard { get; private set; }

		private BelriraObjectInstance()
		{
		}

		/// <summary>
		/// Defaults give no ID (-1), no mouse hit offset, a selectable instance and no billboard.
		/// </summary>
		internal static BelriraObjectInstance Create(BelriraObject obj, Matrix world, BoundingSphere bounds, long uniqueID = -1, float mouseHitOffset = 0.0f, bool allowSelection = true, object tag = null, bool isBillboard = false)
		{
			return new BelriraObjectInstance
			{
				Object = obj,
				World = world,
				Bounds = bounds,
				UniqueID = uniqueID,
				MouseHitOffset = mouseHitOffset,
				AllowSelection = allowSelection,
				Tag = tag,
				IsBillboard = isBillboard
			};
		}

		public override string ToString()
		{
			return Object.ToString();
		}
	}
}
