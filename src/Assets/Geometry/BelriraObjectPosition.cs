/*
 * Holds an object's rotation, scaling and translation as three Vector3 values, read from a stream
 * and written back as nine floats in that order.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.IO;

namespace BELRIRA.Assets.Geometry
{
	class BelriraObjectPosition
	{
		internal Vector3 Rotation;
		internal Vector3 Scaling;
		internal Vector3 Translation;

		internal BelriraObjectPosition(IReader reader)
		{
			Rotation = new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
			Scaling = new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
			Translation = new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
		}

		/// <summary>
		/// Omitted parts default to zero rotation, unit scale and zero translation.
		/// </summary>
		internal BelriraObjectPosition(Vector3? rotation = null, Vector3? scaling = null, Vector3? translation = null)
		{
			Rotation = rotation ?? Vector3.Zero;
			Scaling = scaling ?? Vector3.One;
			Translation = translation ?? Vector3.Zero;
		}

		/// <summary>
		/// Writes in the same order that the reader constructor reads, so a written position reads
		/// back into the same fields.
		/// </summary>
		internal void Write(IWriter writer)
		{
			writer.Write(Rotation.X);
			writer.Write(Rotation.Y);
			writer.Write(Rotation.Z);

			writer.Write(Scaling.X);
			writer.Write(Scaling.Y);
			writer.Write(Scaling.Z);

			writer.Write(Translation.X);
			writer.Write(Translation.Y);
			writer.Write(Translation.Z);
		}
	}
}
