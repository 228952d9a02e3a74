/*
 * Moves one edge of a four-vertex quad by value along X or Y. The Z of the moved vertices changes
 * in proportion, so they stay on the slope between the edge's vertex pair. It uses the same corner
 * order: 0 and 1 form the north side, 2 and 3 the south side, 0 and 2 the west side, and 1 and 3
 * the east side.
 */
using BELRIRA.Core.Display;

namespace BELRIRA.Core.Utilities
{
	public class VectorUtility
	{
		internal static void ModifyEastEdge(VxData[] v, float value)
		{
			// Example: v0 at x 0, z 10 and v1 at x 10, z 0 with value 5 give rx 0.5 and h0 5. v1
			// then moves to x 15, z -5, which keeps the slope of -1 per unit of x.
			float rx = (value / (v[1].Position.X - v[0].Position.X));
			float h0 = (v[0].Position.Z - v[1].Position.Z) * rx;

			rx = (value / (v[3].Position.X - v[2].Position.X));
			float h1 = (v[2].Position.Z - v[3].Position.Z) * rx;

			v[1].Position.X += value;
			v[1].Position.Z -= h0;

			v[3].Position.X += value;
			v[3].Position.Z -= h1;
		}

		internal static void ModifyWestEdge(VxData[] v, float value)
		{
			// 'v' is a reference pointer, but 'value' is not.
			// We perform its operation but don't write back to it.

			float rx = (value / (v[1].Position.X - v[0].Position.X));
			float h0 = (v[0].Position.Z - v[1].Position.Z) * rx;

			rx = (value / (v[3].Position.X - v[2].Position.X));
			float h1 = (v[2].Position.Z - v[3].Position.Z) * rx;

			// This uses the same ratio as the east edge, but applied to the west vertices. With
			// the numbers above, v0 moves to x 5, z 5, which stays on the line.
			v[0].Position.X += value;
			v[0].Position.Z -= h0;

			v[2].Position.X += value;
			v[2].Position.Z -= h1;
		}

		internal static void ModifySouthEdge(VxData[] v, float value)
		{
			// 'v' is a reference pointer, but 'value' is not.
			// We perform its operation but don't write back to it.

			float rx = (value / (v[2].Position.Y - v[0].Position.Y));
			float h0 = (v[0].Position.Z - v[2].Position.Z) * rx;

			rx = (value / (v[3].Position.Y - v[1].Position.Y));
			float h1 = (v[1].Position.Z - v[3].Position.Z) * rx;

			// The ratio here comes from the Y span between the north and south vertices of each
			// column.
			v[2].Position.Y += value;
			v[2].Position.Z -= h0;

			v[3].Position.Y += value;
			v[3].Position.Z -= h1;
		}

		internal static void ModifyNorthEdge(VxData[] v, float value)
		{
			// 'v' is a reference pointer, but 'value' is not.
			// We perform its operation but don't write back to it.

			float rx = (value / (v[2].Position.Y - v[0].Position.Y));
			float h0 = (v[0].Position.Z - v[2].Position.Z) * rx;

			rx = (value / (v[3].Position.Y - v[1].Position.Y));
			float h1 = (v[1].Position.Z - v[3].Position.Z) * rx;

			v[0].Position.Y += value;
			v[0].Position.Z -= h0;

			// Each vertex's Z change uses its own column's slope, so the two columns can move by
			// different heights.
			v[1].Position.Y += value;
			v[1].Position.Z -= h1;
		}
	}
}
