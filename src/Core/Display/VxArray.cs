using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	/// <summary>
	/// Pool for VxData[] arrays.
	/// </summary>
	internal class VxArray
	{
		private const int SIZE_SMALL = 512;
		private const int SIZE_LARGE = 4096;
		public const int MAX_NUM_QUADS = SIZE_LARGE / 6;

		private static readonly Queue<VxArray> _VertexLists = new Queue<VxArray>(256);
		private static readonly Queue<VxData[]> _VerticesSmall = new Queue<VxData[]>(256);
		private static readonly Queue<VxData[]> _VerticesLarge = new Queue<VxData[]>(256);

		private VxData[] _Vertices;
		private int _Count;

		internal static void Enqueue(VxArray vs)
		{
			if (vs._Vertices.Length == SIZE_SMALL)
				_VerticesSmall.Enqueue(vs._Vertices);
			else if (vs._Vertices.Length == SIZE_LARGE)
				_VerticesLarge.Enqueue(vs._Vertices);
			else
				throw new System.Exception(string.Format("Could not enqueue VxArray of size {0}.", vs._Vertices.Length));
			vs._Vertices = null;
			_VertexLists.Enqueue(vs);
		}

		internal static VxArray Dequeue()
		{
			VxArray vs = GetEmptyVxArray();
			if (_VerticesSmall.Count > 0)
				vs._Vertices = _VerticesSmall.Dequeue();
			else
				vs._Vertices = new VxData[SIZE_SMALL];
			return vs;
		}

		private static void ExchangeSmallForLarge(VxArray vs)
		{
			if (vs._Vertices.Length == SIZE_LARGE)
			{
				throw new System.Exception("Could not exchange large VxArray for large VxArray");
			}
			VxData[] newVs = vs._Vertices;
			VxData[] largeVs;
			if (_VerticesLarge.Count > 0)
			{
				largeVs = _VerticesLarge.Dequeue();
			}
			else
			{
				largeVs = new VxData[SIZE_LARGE];
			}
			System.Array.Copy(newVs, largeVs, vs._Count);
			_VerticesSmall.Enqueue(newVs);
			vs._Vertices = largeVs;
		}

		private static VxArray GetEmptyVxArray()
		{
			VxArray vc;
			if (_VertexLists.Count > 0)
			{
				vc = _VertexLists.Dequeue();
				vc.Clear();
			}
			else
			{
				vc = new VxArray();
			}
			return vc;
		}

		public VxData[] Vertices	{ get { return _Vertices; } }
		public int Count			{ get { return _Count; } }

		private VxArray()
		{
			_Vertices = null;
			_Count = 0;
		}

		public void Clear()
		{
			_Count = 0;
		}
		
		/// <summary>
		/// Helper creates vertex buffer for primitives as two triangles.
		/// Return false if we overflow the array.
		/// </summary>
		internal bool AddQuad(VxData[] quad)
		{
			// NOTE: Big card MAX_NUM_QUADS was 682, so allocated 4092 array entries, but 4096 would have been optimal.
			if (_Count + 6 > _Vertices.Length)
			{
				if (_Vertices.Length == SIZE_LARGE)
				{
					return false;
				}
				ExchangeSmallForLarge(this);
			}

			//	NOTE: We draw the polygon as a pair of triangles
			//	Triangle A: vertex[0], vertex[1], vertex[2]
			//	Triangle B: vertex[2], vertex[1], vertex[3]
			_Vertices[_Count++] = quad[0];
			_Vertices[_Count++] = quad[1];
			_Vertices[_Count++] = quad[2];
			_Vertices[_Count++] = quad[2];
			_Vertices[_Count++] = quad[1];
			_Vertices[_Count++] = quad[3];
			return true;
		}
	}
}
