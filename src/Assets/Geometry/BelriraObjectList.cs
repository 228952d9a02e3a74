/*
 * The objects of one model file, which BelriraObject.ResolveChildren searches by name for the
 * children an object lists.
 */
using System.Collections.Generic;

namespace BELRIRA.Assets.Geometry
{
	class BelriraObjectList : List<BelriraObject>
	{
		/// <summary>
		/// The object with exactly this name, or null.
		/// </summary>
		internal BelriraObject FindObject(string name)
		{
			return Find(o => o.Name == name);
		}
	}
}
