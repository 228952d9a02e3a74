/*
 * Four compass directions, numbered clockwise from North = 0 to West = 3.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.Updating;

namespace BELRIRA.Assets.Maps
{
	public enum EDirection4
	{
		North = 0,
		East = 1,
		South = 2,
		West = 3
	}
}
