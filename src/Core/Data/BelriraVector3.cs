/*
 * A three-component float vector, the model tools' counterpart of BelriraVector4: an OBJ vertex,
 * normal or collision point, or a colour fitted by the texture encoder.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Data
{
	internal class BelriraVector3
	{
		internal float X;
		internal float Y;
		internal float Z;

		internal BelriraVector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		internal BelriraVector3(Vector3 value) : this(value.X, value.Y, value.Z)
		{
		}
	}
}
