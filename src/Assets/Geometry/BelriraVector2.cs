/*
 * A two-component float vector, as the model tools store a texture coordinate.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Assets.Geometry
{
	internal class BelriraVector2
	{
		internal float X;
		internal float Y;

		internal BelriraVector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		internal BelriraVector2(Vector2 value) : this(value.X, value.Y)
		{
		}
	}
}
