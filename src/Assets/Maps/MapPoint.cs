/*
 * A tile on a dungeon map and the way it faces. X runs east and Y runs south, so North is one
 * step to Y - 1, as the automap's offsets have it; Z is the level. Coordinates are whole tiles
 * (int) and widen to float where the 3D view multiplies them by the tile size. Adding or
 * subtracting a point adds or subtracts its coordinates as a step and keeps the left side's
 * facing; stepping returns a new point, so a caller can check it before moving.
 */
namespace BELRIRA.Assets.Maps
{
	internal class MapPoint
	{
		internal int X { get; private set; }
		internal int Y { get; private set; }
		internal int Z { get; private set; }
		internal EDirection4 Facing { get; set; }

		internal MapPoint(int x, int y, int z, EDirection4 facing)
		{
			X = x;
			Y = y;
			Z = z;
			Facing = facing;
		}

		/// <summary>
		/// The one-tile steps ahead of and to the right of the given point's facing.
		/// </summary>
		internal static void GetForwardAndRight(MapPoint position, out OrientedPoint forwardAndRight)
		{
			forwardAndRight = new OrientedPoint(Step(position.Facing), Step((EDirection4)(((int)position.Facing + 1) % 4)));
		}

		/// <summary>
		/// A copy of the point one tile further in the given direction, with its facing unchanged.
		/// </summary>
		internal static T GetNextTileFromDirection<T>(T position, EDirection4 direction) where T : MapPoint
		{
			T next = (T)position.MemberwiseClone();
			MapPoint step = Step(direction);
			next.X += step.X;
			next.Y += step.Y;
			return next;
		}

		private static MapPoint Step(EDirection4 direction)
		{
			switch (direction)
			{
				case EDirection4.North: return new MapPoint(0, -1, 0, direction);
				case EDirection4.East: return new MapPoint(1, 0, 0, direction);
				case EDirection4.South: return new MapPoint(0, 1, 0, direction);
				default: return new MapPoint(-1, 0, 0, direction);
			}
		}

		public static MapPoint operator +(MapPoint a, MapPoint b)
		{
			return new MapPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.Facing);
		}

		public static MapPoint operator -(MapPoint a, MapPoint b)
		{
			return new MapPoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.Facing);
		}

		public override string ToString()
		{
			return $"{X},{Y},{Z} {Facing}";
		}
	}
}
