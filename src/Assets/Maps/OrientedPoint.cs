/*
 * The two one-tile steps seen from a facing: Forward, the way it faces, and Right, a quarter turn
 * clockwise from it. MapPoint.GetForwardAndRight makes them.
 */
namespace BELRIRA.Assets.Maps
{
	internal class OrientedPoint
	{
		internal MapPoint Forward { get; }
		internal MapPoint Right { get; }

		internal OrientedPoint(MapPoint forward, MapPoint right)
		{
			Forward = forward;
			Right = right;
		}
	}
}
