/*
 * Collects quads and triangles into pooled vertex arrays and draws them as triangle lists through
 * one shared identity index buffer. Arrays come in three sizes, each with its own static queue.
 * When a call's array fills, UpgradeSize copies it into the next size and returns the old one; a
 * full large array is set aside and replaced with a fresh large one. Clear hands every array the
 * call holds back to its queue, and Dequeue then starts a reused call on a small array again. Draw
 * sends each set-aside large array, then the current one.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace BELRIRA.Core.Display.DisplayCalls
{
    internal class DisplayCallVertexList : DisplayCall
    {
        /// <summary>
        /// Tier capacities in vertices; each is a multiple of 6, so 48, 768 and 24576 hold 8, 128
        /// and 4096 quads.
        /// </summary>
        const int VxCountSmall = 48;
        const int VxCountMedium = 768;
        const int VxCountLarge = 24576;

        /// <summary>
        /// The pools are static and shared, so arrays move between calls.
        /// </summary>
        static readonly Queue<DisplayCallVertexList> _QueuedVertexLists = new Queue<DisplayCallVertexList>();
        static readonly Queue<VxData[]> _QueuedVxDataSmall = new Queue<VxData[]>();
        static readonly Queue<VxData[]> _QueuedVxDataMedium = new Queue<VxData[]>();
        static readonly Queue<VxData[]> _QueuedVxDataLarge = new Queue<VxData[]>();

        /// <summary>
        /// Full large arrays set aside on overflow, kept in order until Draw and returned on Clear.
        /// </summary>
        readonly List<VxData[]> _VerticesCompleteForLargeLists = new List<VxData[]>();
        /// <summary>
        /// Indices 0 to 24575 map each vertex to itself, so vertices draw in stored order; the
        /// largest value fits in a short.
        /// </summary>
        static readonly short[] _IndexBufferQuadMany = CreateIndexBufferForSixVertexQuads(VxCountLarge);

        static short[] CreateIndexBufferForSixVertexQuads(int vxCount)
        {
            var result = new short[vxCount];
            for (var i = 0; i < result.Length; ++i)
                result[i] = (short)i;

            return result;
        }

        internal static void EnqueueAndClear(DisplayCallVertexList call)
        {
            call.Clear();
            _QueuedVertexLists.Enqueue(call);
        }

        /// <summary>
        /// A pooled call had its array dropped by Clear, so UpgradeSize starts it again at the
        /// small tier.
        /// </summary>
        internal static DisplayCallVertexList Dequeue()
        {
            DisplayCallVertexList dc;
            if (_QueuedVertexLists.Count > 0)
            {
                dc = _QueuedVertexLists.Dequeue();
                dc.UpgradeSize();
            }
            else
                dc = new DisplayCallVertexList();

            return dc;
        }

        internal static void Debug()
        {
        }

        public VxData[] Vertices {get {return _Vertices; }}
        public int VertexCount {get {return _Count;} }

        /// <summary>
        /// Texture atlas cannot be modified after a DCVL plumbes this property.
        /// </summary>
        public Texture2D Texture;
        VxData[] _Vertices;
        int _Count;

        private DisplayCallVertexList()
        {
            UpgradeSize();
        }

        /// <summary>
        /// Requires a current array: a second Clear without an UpgradeSize in between would fail on
        /// the null array.
        /// </summary>
        public override void Clear()
        {
            Texture = null;
            _Count = 0;

            // The array goes back to the queue for its own length, and at the large tier every
            // set-aside array goes with it.
            int size = _Vertices.Length;
            switch (size)
            {
                case VxCountSmall:
                    _QueuedVxDataSmall.Enqueue(_Vertices);
                    break;
                case VxCountMedium:
                    _QueuedVxDataMedium.Enqueue(_Vertices);
                    break;
                case VxCountLarge:
                    _QueuedVxDataLarge.Enqueue(_Vertices);
                    for (var i = 0; i < _VerticesCompleteForLargeLists.Count; ++i)
                        _QueuedVxDataLarge.Enqueue(_VerticesCompleteForLargeLists[i]);
                    _VerticesCompleteForLargeLists.Clear();
                    break;
                // Arrays of any other length did not come from these tiers.
                default:
                    throw new Exception(string.Format("DisplayCallVertexList.EnqueueAndClear: unhandled count of {0}", _Vertices.Length));
            }
            _Vertices = null;
        }

        /// <summary>
        /// Requires the effect not to override textures; otherwise this throws.
        /// </summary>
        public override void Draw(GraphicsDevice graphics, EffectState effect, Texture2D pixel)
        {
            if (!effect.IsTextureOverride)
                graphics.Textures[0] = Texture;
            else
                throw new Exception();

            // Completed large arrays draw at full length, 24576 vertices as 8192 triangles; their
            // unused tail was zeroed when they were set aside.
            for (var i = 0; i < _VerticesCompleteForLargeLists.Count; ++i)
            {
                var list = _VerticesCompleteForLargeLists[i];
                graphics.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, list, 0, list.Length, _IndexBufferQuadMany, 0, list.Length / 3,
                    VxData.VertexDeclaration);
            }

            // The current array draws only its first VertexCount vertices.
            graphics.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList, Vertices, 0, VertexCount, _IndexBufferQuadMany, 0, VertexCount / 3,
                VxData.VertexDeclaration);
        }

        public void DrawTransparent()
        {
        }

        /// <summary>
        /// Expects four corners and writes them as triangles 0-1-2 and 2-1-3, sharing the 1-2 edge;
        /// growth happens before writing if six more vertices would not fit.
        /// </summary>
        internal void AddQuad(VxData[] vs)
        {
            if (_Count + 6 > _Vertices.Length)
                UpgradeSize();
            _Vertices[_Count++] = vs[0];
            _Vertices[_Count++] = vs[1];
            _Vertices[_Count++] = vs[2];
            _Vertices[_Count++] = vs[2];
            _Vertices[_Count++] = vs[1];
            _Vertices[_Count++] = vs[3];
        }
        
        internal void AddTri(VxData[] vs)
        {
            // A triangle needs only three free slots: at 45 of 48 it still fits, while a quad
            // would first move to a 768 array.
            if (_Count + 3 > _Vertices.Length)
                UpgradeSize();
            _Vertices[_Count++] = vs[0];
            _Vertices[_Count++] = vs[1];
            _Vertices[_Count++] = vs[2];
        }

        /// <summary>
        /// Moves the call one step along small, medium, large, then further large arrays; the count
        /// is kept on every step except the last.
        /// </summary>
        private void UpgradeSize()
        {
            VxData[] newVU;
            int size = _Vertices?.Length ?? 0;
            switch (size)
            {
                case 0:
                    _Vertices = _QueuedVxDataSmall.Count > 0 ? _QueuedVxDataSmall.Dequeue() : new VxData[VxCountSmall];
                    break;
                case VxCountSmall:
                    newVU = _QueuedVxDataMedium.Count > 0 ? _QueuedVxDataMedium.Dequeue() : new VxData[VxCountMedium];
                    // All existing vertices are copied, so _Count stays valid in the bigger array.
                    Array.Copy(_Vertices, newVU, _Vertices.Length);
                    _QueuedVxDataSmall.Enqueue(_Vertices);
                    _Vertices = newVU;
                    break;
                case VxCountMedium:
                    newVU = _QueuedVxDataLarge.Count > 0 ? _QueuedVxDataLarge.Dequeue() : new VxData[VxCountLarge];
                    Array.Copy(_Vertices, newVU, _Vertices.Length);
                    _QueuedVxDataMedium.Enqueue(_Vertices);
                    _Vertices = newVU;
                    break;
                case VxCountLarge:
                    // Zeroes the unused tail, so the full-length draw of this array adds only
                    // zero-area triangles there.
                    Array.Clear(_Vertices, _Count, _Vertices.Length - _Count);
                    _VerticesCompleteForLargeLists.Add(_Vertices);
                    _Vertices = _QueuedVxDataLarge.Count > 0 ? _QueuedVxDataLarge.Dequeue() : new VxData[VxCountLarge];
                    // The new large array starts empty, and the vertices already written live in
                    // the set-aside list.
                    _Count = 0;
                    break;
                default:
                    throw new Exception(string.Format("DisplayCallVertexList.EnqueueAndClear: unhandled count of {0}", _Vertices.Length));
            }
        }

        /// <summary>
        /// Shows used and total vertices, e.g. "VertexList (12/48 verts)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("VertexList ({0}/{1} verts)", _Count, _Vertices.Length);
        }
    }
}
