using System;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Display
{
	internal static class PreTransformedQuad
	{
		private static readonly VxData[] Vertices = new VxData[4];

		/// <summary>
		/// uv = bounds in UV coordinates (min x, min y, max x, max y)
		/// area = bounds in screen pixels (width, height).
		/// hue = color for "modulate" blend mode.
		/// </summary>
		internal static VxData[] Create(Vector3 position, Vector2 area, Vector4 uv, Color hue, Vector4 data)
		{
			Vertices[0] = new VxData(position, new Vector2(uv.X, uv.Y), hue, Vector3.Zero, data);
			Vertices[1] = new VxData(position + new Vector3(area.X, 0f, 0f), new Vector2(uv.Z, uv.Y), hue, Vector3.Zero, data);
			Vertices[2] = new VxData(position + new Vector3(0f, area.Y, 0f), new Vector2(uv.X, uv.W), hue, Vector3.Zero, data);
			Vertices[3] = new VxData(position + new Vector3(area, 0f), new Vector2(uv.Z, uv.W), hue, Vector3.Zero, data);
			
			return Vertices;
		}
		
		internal static void Skew(VxData[] vertices, Vector4 skew)
		{
			// Simulated shear by offsetting the X position of the top and bottom edges.
			vertices[0].Position.X += skew.Y;
			vertices[1].Position.X += skew.Y;
			vertices[2].Position.X += skew.W;
			vertices[3].Position.X += skew.W;
		}
		
		internal static void Rotate(VxData[] vertices, Vector3 rotation)
		{
			for (int i=0; i < vertices.Length; i++)
			{
				vertices[i].Position = RotatePoint(vertices[i].Position, rotation);
			}
		}

		private static Vector3 RotatePoint(Vector3 pointToRotate, Vector3 rotation)
		{
			double cosTheta = Math.Cos(rotation.Z);
			double sinTheta = Math.Sin(rotation.Z);

			return new Vector3(
				(float)(cosTheta * (pointToRotate.X - rotation.X) - sinTheta * (pointToRotate.Y - rotation.Y) + rotation.X),
				(float)(sinTheta * (pointToRotate.X - rotation.X) + cosTheta * (pointToRotate.Y - rotation.Y) + rotation.Y),
				pointToRotate.Z);
		}
	}
}
