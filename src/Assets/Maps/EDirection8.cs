/*
 * Eight compass directions, numbered clockwise from North = 0 with the diagonals in between.
 */
namespace BELRIRA.Assets.Maps
{
	internal enum EDirection8
	{
		North = 0,
		NorthEast = 1,
		East = 2,
		SouthEast = 3,
		South = 4,
		SouthWest = 5,
		West = 6,
		NorthWest = 7,
		CardinalOnly = 6
	}
}
