/*
 * Loads a triangle mesh from an "XPTg" package file and exports it again through the OBJ helpers.
 * The base BelriraObject constructor reads the shared header first. The mesh constructor then
 * reads a version, which must be 5, and a geometry type that picks one of two layouts. Type 0
 * stores raw vertex floats and indices only. Type 1 stores a float pool that vertices and optional
 * box collision data index into, plus submeshes and render flags. Write turns the loaded vertices,
 * indices and collision data into lists and faces before handing them to ObjParserAndWriter.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using BELRIRA.Core;
using BELRIRA.Core.Data;
using BELRIRA.Core.Display;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.FileSystem.Processors.ModelSupport;
using BELRIRA.Core.IO;

namespace BELRIRA.Assets.Geometry
{
	class BelriraGeometryMesh : BelriraObject
	{
		internal BelriraGeometrySubmesh[] Submeshes;
		internal short[] Indices;
		internal VxData[] Vertices;

		internal BelriraRenderFlags RenderFlags;

		/// <summary>
		/// Passing null to ResolveChildren leaves child IDs unresolved but still loads the textures
		/// and sets the default effect.
		/// </summary>
		internal static BelriraGeometryMesh Load(string path)
		{
			BelriraGeometryMesh file = new BelriraGeometryMesh(CoreBusServices.Get<LPKFileSystem>().GetFileReader(path));
			file.ResolveChildren(null);

			return file;
		}

		/// <summary>
		/// The base constructor reads this property, and virtual dispatch already reaches this
		/// override there, so a mesh file's header must start with "XPTg" instead of "XPTo".
		/// </summary>
		internal override string FileIdentifier
		{
			get { return "XPTg"; }
		}

		internal BelriraGeometryMesh(string name)
			: base(name)
		{
		}

		internal BelriraGeometryMesh(IReader reader)
			: base(reader)
		{
			// The base constructor has already consumed the common header, so this version belongs
			// to the mesh section alone.
			int vers = reader.Read7BitInt();
			if (vers != 5)
				throw new Exception(String.Format("BelriraGeometryMesh unhandled version {0}", vers));

			int type = reader.Read7BitInt();
			if (type == 0)
				AddGeometry(reader);
			else if (type == 1)
				AddIndexedGeometry(reader);
			else
				throw new Exception(String.Format("Unknown geometry type '{0}' for XPTg file '{1}'.", type, Name));
		}

		/// <summary>
		/// This layout carries no submeshes, render flags or collision data, so those fields keep
		/// their defaults.
		/// </summary>
		internal void AddGeometry(IReader reader)
		{
			// Each vertex is eight inline floats in position, normal, UV order; colour is fixed to
			// white and the extra Vector4 to zero.
			Vertices = new VxData[reader.Read7BitInt()];
			for (int i = 0; i < Vertices.Length; ++i)
			{
				Vector3 vec = ReadVector3(reader), norm = ReadVector3(reader);
				Vector2 uv = ReadVector2(reader);
				Vertices[i] = new VxData(vec, uv, Color.White, norm, Vector4.Zero);
			}

			Indices = new short[reader.Read7BitInt()];
			for (int i = 0; i < Indices.Length; ++i)
				Indices[i] = (short)reader.Read7BitInt();
		}

		internal void AddIndexedGeometry(IReader reader)
		{
			// A pool of floats; every vertex and collision component below is a 7-bit index into
			// this array, not a literal value.
			float[] floats = new float[reader.Read7BitInt()];
			for (int i = 0; i < floats.Length; ++i)
				floats[i] = reader.ReadFloat();

			Vertices = new VxData[reader.Read7BitInt()];
			// C# evaluates arguments left to right, so each vertex reads eight pool indices in
			// position, UV, normal order, unlike the position, normal, UV order of AddGeometry;
			// e.g. indices 0..7 give position (f0,f1,f2), UV (f3,f4) and normal (f5,f6,f7).
			for (int i = 0; i < Vertices.Length; ++i)
				Vertices[i] = new VxData(
					new Vector3(floats[reader.Read7BitInt()], floats[reader.Read7BitInt()], floats[reader.Read7BitInt()]),
					new Vector2(floats[reader.Read7BitInt()], floats[reader.Read7BitInt()]),
					Color.White,
					new Vector3(floats[reader.Read7BitInt()], floats[reader.Read7BitInt()], floats[reader.Read7BitInt()]),
					Vector4.Zero);

			Indices = new short[reader.Read7BitInt()];
			for (int i = 0; i < Indices.Length; ++i)
				Indices[i] = (short)reader.Read7BitInt();

			// A count of zero leaves Submeshes null rather than an empty array, and WriteData
			// receives that null.
			int submeshCount = reader.Read7BitInt();
			if (submeshCount == 0)
				Submeshes = null;
			else
			{
				Submeshes = new BelriraGeometrySubmesh[submeshCount];
				for (int i = 0; i < Submeshes.Length; i++)
				{
					// Each submesh is five 7-bit ints read in argument order, the third cast to
					// its render flags.
					Submeshes[i] = new BelriraGeometrySubmesh(reader.Read7BitInt(), reader.Read7BitInt(), (BelriraRenderFlags)reader.Read7BitInt(), reader.Read7BitInt(), reader.Read7BitInt());
				}
			}
			RenderFlags = (BelriraRenderFlags)reader.Read7BitInt(); 
			// Type 0 returns at once, leaving every collision field at its default.
			int colltype = reader.Read7BitInt();
			if (colltype == 0)
				return;
			else if (colltype == 1) //Box
			{
				// The box corners are literal floats (min, then max), while the collision vertices
				// below are pool indices.
				CollisionBox = new BoundingBox(ReadVector3(reader), ReadVector3(reader));
				CollisionSphere = BoundingSphere.CreateFromBoundingBox(CollisionBox);
				CollisionVertices = new Vector3[reader.Read7BitInt()];
				for (int i = 0; i < CollisionVertices.Length; ++i)
				{
					CollisionVertices[i] = new Vector3(floats[reader.Read7BitInt()], floats[reader.Read7BitInt()],floats[reader.Read7BitInt()]);
				}
				CollisionIndices = new short[reader.Read7BitInt()];
				for (int i = 0; i < CollisionIndices.Length; ++i)
					CollisionIndices[i] = (short)reader.Read7BitInt();

			}
			else {
				throw new Exception(String.Format("Unknown collision type '{0}' for XPTg file '{1}'.", colltype, Name));
			
			}
	    }

		/// <summary>
		/// Null texture slots stay null in texturePaths; doSaveTexture maps each texture name to
		/// the path that gets written.
		/// </summary>
		internal void Write(IWriter writer, string name, Func<string, string> doSaveTexture)
		{
			string[] texturePaths = new string[Textures.Length];

			for (int i = 0; i < Textures.Length; i++)
			{
				if (Textures[i] != null)
				{
					texturePaths[i] = doSaveTexture(Textures[i].Name);
				}
			}

			// One dictionary is shared by all four lists and is passed on to WriteData.
			var indicesDict = new Dictionary<float, int>();

			var vList = new ObjParserAndWriter.IndexedV3List();
			var vtList = new ObjParserAndWriter.IndexedV2List();
			var vnList = new ObjParserAndWriter.IndexedV3List();
			var vcList = new ObjParserAndWriter.IndexedV3List();

			var faces = new List<ObjParserAndWriter.Face>();

			// All lists are filled once per vertex in the same order, and the faces below use the
			// same vertex index for position, UV and normal.
			foreach (var vertex in Vertices)
			{
				vList.Add(indicesDict, new BelriraVector3(vertex.Position));
				vtList.Add(indicesDict, new BelriraVector2(vertex.UV));
				vnList.Add(indicesDict, new BelriraVector3(vertex.Normal));
			}

			if (CollisionVertices != null)
			{
				foreach (var vertex in CollisionVertices)
				{
					vcList.Add(indicesDict, new BelriraVector3(vertex));
				}
			}

			// Every three indices make one face, each shifted by one because OBJ indices start at
			// 1; e.g. triangle 0,1,2 becomes faces 1/1/1, 2/2/2, 3/3/3.
			for (int i = 0; i < Indices.Length; i += 3)
			{
				faces.Add(new ObjParserAndWriter.Face(new ObjParserAndWriter.VertexIndex3(Indices[i] + 1, Indices[i] + 1, Indices[i] + 1), new ObjParserAndWriter.VertexIndex3(Indices[i + 1] + 1, Indices[i + 1] + 1, Indices[i + 1] + 1), new ObjParserAndWriter.VertexIndex3(Indices[i + 2] + 1, Indices[i + 2] + 1, Indices[i + 2] + 1)));
			}

			ObjParserAndWriter.ParseFacesToVerticesAndIndex(faces, vList, vtList, vnList, out var finalVertices, out var finalIndices);

			ObjParserAndWriter.WriteData(writer, name, Flags, indicesDict, vList, vtList, vnList, finalVertices, finalIndices, GetGcgOptionsFromRenderFlags(RenderFlags), vcList, CollisionIndices, texturePaths, null, Submeshes, null);
		}

		/// <summary>
		/// Only TwoSided carries over; any other render flag is dropped from the export.
		/// </summary>
		private GcgOptions GetGcgOptionsFromRenderFlags(BelriraRenderFlags flags)
		{
			GcgOptions options = GcgOptions.None;

			if (flags.HasFlag(BelriraRenderFlags.TwoSided))
			{
				options |= GcgOptions.TwoSided;
			}

			return options;
		}

		public override string ToString()
		{
			// The triangle count assumes three indices per triangle, e.g. 36 indices give 12 tris.
			return String.Format("{0} ({1} verts, {2} tris)", Name, Vertices.Length, Indices.Length / 3);
		}
	}
}
