/*
 * Builds small in-memory meshes: a bounding-box cube, a single screen triangle, a billboard quad
 * and two grabber shapes. Each factory uses the name-only BelriraGeometryMesh constructor, so
 * nothing is read from a file. Each one fills Vertices, Indices, Effect and Textures directly. The
 * index arrays are static and shared by every mesh built from them.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.Display;
using BELRIRA.Core.FileSystem;

namespace BELRIRA.Assets.Geometry
{
	static class BelriraObjectHelper
	{
		/// <summary>
		/// Twelve triangles over the eight corners made in CreateBoundingCube; in a corner index,
		/// bit 0 selects Max.X, bit 1 selects Max.Y and bit 2 selects Min.Z instead of Max.Z.
		/// </summary>
		internal static readonly short[] BoundingCubeIndices = new short[]{
			0, 1, 2, 2, 1, 3, // Front face.
			0, 4, 1, 1, 4, 5, // Left face.
			0, 2, 4, 2, 6, 4, // Top face.
			2, 3, 6, 3, 7, 6, // Bottom face.
			1, 5, 3, 3, 5, 7, // Right face.
			4, 6, 5, 5, 6, 7, // Back face.
		};

		private static readonly short[] TriVertIndices = new short[] { 0, 1, 2 };
		/// <summary>
		/// Two triangles, 0-1-2 and 2-1-3, covering the four billboard corners.
		/// </summary>
		private static readonly short[] BillboardVertIndices = new short[]{0, 1, 2, 2, 1, 3};
		/// <summary>
		/// Four side triangles from vertex 0, plus two for the square base formed by vertices 1 to
		/// 4.
		/// </summary>
		private static readonly short[] GrabberModelMoveIndices = new short[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 1, 1, 4, 3, 1, 3, 2 };
		/// <summary>
		/// Four triangles from vertex 0 and four from vertex 5, each using a pair of neighbours
		/// from the ring of vertices 1 to 4.
		/// </summary>
		private static readonly short[] GrabberModelRotateIndices = new short[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 1, 5, 2, 1, 5, 3, 2, 5, 4, 3, 5, 1, 4 };

		/// <summary>
		/// The Max.Z corners are white and the Min.Z corners are yellow, green, blue and red. Every
		/// normal is Vector3.One, and the texture is BelriraTexture.PixelOpaque.
		/// </summary>
		internal static BelriraGeometryMesh CreateBoundingCube(BoundingBox box, string name)
		{
			return new BelriraGeometryMesh(name)
			{
				Indices = BoundingCubeIndices,
				Vertices = new []
				{
					new VxData(new Vector3(box.Min.X, box.Min.Y, box.Max.Z), Vector2.Zero, Color.White, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Max.X, box.Min.Y, box.Max.Z), Vector2.Zero, Color.White, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Min.X, box.Max.Y, box.Max.Z), Vector2.Zero, Color.White, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Max.X, box.Max.Y, box.Max.Z), Vector2.Zero, Color.White, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Min.X, box.Min.Y, box.Min.Z), Vector2.Zero, Color.Yellow, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Max.X, box.Min.Y, box.Min.Z), Vector2.Zero, Color.Green, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Min.X, box.Max.Y, box.Min.Z), Vector2.Zero, Color.Blue, Vector3.One, Vector4.Zero),
					new VxData(new Vector3(box.Max.X, box.Max.Y, box.Min.Z), Vector2.Zero, Color.Red, Vector3.One, Vector4.Zero),
				},
				Effect = "model",
				Textures = new[] { BelriraTexture.PixelOpaque }
			};
		}

		/// <summary>
		/// Treats LocalUV as a rectangle with corners (X,Y) and (Z,W): v0 gets (X,Y), v1 gets (X,W)
		/// and v2 gets (Z,W). The data value is copied unchanged into all three vertices.
		/// </summary>
		internal static BelriraGeometryMesh CreateScreenTri(string name, Vector3 v0, Vector3 v1, Vector3 v2, IBelriraTexture texture, Vector4 data)
		{
			return new BelriraGeometryMesh(name)
			{
				Effect = "billboard",

				Indices = TriVertIndices,

				Vertices = new[]
				{
					new VxData(v0, new Vector2(texture.LocalUV.X, texture.LocalUV.Y), Color.White, Vector3.One, data),
					new VxData(v1, new Vector2(texture.LocalUV.X, texture.LocalUV.W), Color.White, Vector3.One, data),
					new VxData(v2, new Vector2(texture.LocalUV.Z, texture.LocalUV.W), Color.White, Vector3.One, data),
				},

				Textures = new[] { texture }
			};
		}

		/// <summary>
		/// All four positions are zero. Each corner carries its pixel size in its last vector,
		/// packed by the Make*UV helpers, plus a LocalUV texture corner and the hue as vertex
		/// colour.
		/// </summary>
		internal static BelriraGeometryMesh CreateScreenBillboard(string name, byte size, IBelriraTexture texture, Color hue)
		{
			return new BelriraGeometryMesh(name)
			{
				Effect = "billboard",

				Indices = BillboardVertIndices,

				Vertices = new[]
				{
					new VxData(Vector3.Zero, new Vector2(texture.LocalUV.X, texture.LocalUV.Y), hue, Vector3.One, MakeUpperLeftUV(size, size)),
					new VxData(Vector3.Zero, new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue, Vector3.One, MakeUpperRightUV(size, size)),
					new VxData(Vector3.Zero, new Vector2(texture.LocalUV.X, texture.LocalUV.W), hue, Vector3.One, MakeLowerLeftUV(size, size)),
					new VxData(Vector3.Zero, new Vector2(texture.LocalUV.Z, texture.LocalUV.W), hue, Vector3.One, MakeLowerRightUV(size, size)),
				},

				Textures = new[] { texture }
			};
		}

		/// <summary>
		/// A downward square pyramid: the tip sits size below the origin and the base corners sit
		/// 0.3 × size out along ±X and ±Z. E.g. size 10 puts the tip at y = -10 and the corners 3
		/// units out. Each normal points along its vertex's own axis.
		/// </summary>
		internal static BelriraGeometryMesh CreateGrabberModelMove(string name, float size, IBelriraTexture texture, Color hue, Vector4 data)
		{
			float size2 = size * 0.3f;

			return new BelriraGeometryMesh(name)
			{
				Effect = "model",

				Indices = GrabberModelMoveIndices,

				Vertices = new[]
				{
					new VxData(new Vector3(0, -size, 0), new Vector2(texture.LocalUV.X, texture.LocalUV.Y), hue, -Vector3.UnitY, data),
					new VxData(new Vector3(-size2, 0, 0), new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue, -Vector3.UnitX, data),
					new VxData(new Vector3(0, 0, -size2), new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue, -Vector3.UnitZ, data),
					new VxData(new Vector3(size2, 0, 0), new Vector2(texture.LocalUV.X, texture.LocalUV.W), hue, Vector3.UnitX, data),
					new VxData(new Vector3(0, 0, size2), new Vector2(texture.LocalUV.Z, texture.LocalUV.W), hue, Vector3.UnitZ, data),
				},

				Textures = new[] { texture }
			};
		}

		/// <summary>
		/// Two pyramids share a ring of four vertices in the YZ plane, with tips at ±y along X; the
		/// local y is used as the X offset. E.g. size 10 gives middle 2, tips at x = ±7.5 and ring
		/// points at y = -3, z = -2, y = 1 and z = 2. BoundsSphere has radius middle around the
		/// origin.
		/// </summary>
		internal static BelriraGeometryMesh CreateGrabberModelRotate(string name, float size, BelriraTexture texture, Color hue, Vector4 data)
		{
			float middle = size * 0.2f;
			BoundingSphere bs = new BoundingSphere(Vector3.Zero, middle);
			float y = size * 0.75f;

			return new BelriraGeometryMesh(name)
			{
				BoundsSphere = bs,
				Effect = "model",

				Indices = GrabberModelRotateIndices,

				Vertices = new[]
				{
					new VxData(new Vector3( y, middle, 0), new Vector2(texture.LocalUV.X, texture.LocalUV.Y), hue, Vector3.UnitX, data),
					new VxData(new Vector3(0, -middle*1.5f, 0), new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue, -Vector3.UnitY, data),
					new VxData(new Vector3(0, 0, -middle), new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue, -Vector3.UnitZ, data),
					new VxData(new Vector3(0, middle*0.5f, 0), new Vector2(texture.LocalUV.X, texture.LocalUV.W), hue, Vector3.UnitY, data),
					new VxData(new Vector3(0, 0, middle), new Vector2(texture.LocalUV.Z, texture.LocalUV.W), hue, Vector3.UnitZ, data),
					new VxData(new Vector3(-y, middle, 0), new Vector2(texture.LocalUV.X, texture.LocalUV.Y), hue, -Vector3.UnitX, data),
				},

				Textures = new[] { texture }
			};
		}

		/// <summary>
		/// The four helpers put x and y in different components, shifted left by 0, 8, 16 or 24
		/// bits; e.g. size 16 gives (16, 4096, 0, 0) here.
		/// </summary>
		static Vector4 MakeUpperLeftUV(byte x, byte y)
		{
			return new Vector4(x, (y << 8), 0, 0);
		}

		static Vector4 MakeUpperRightUV(byte x, byte y)
		{
			// Size 16 gives (0, 4096, 0, 1048576).
			return new Vector4(0, (y << 8), 0, (x << 16));
		}

		static Vector4 MakeLowerLeftUV(byte x, byte y)
		{
			// Size 16 gives (16, 0, 0, 268435456).
			return new Vector4(x, 0, 0, (y << 24));
		}

		static Vector4 MakeLowerRightUV(byte x, byte y)
		{
			// Size 16 gives (0, 0, 1048576, 268435456).
			return new Vector4(0, 0, (x << 16), (y << 24));
		}
	}
}
