/*
 * Converts a Wavefront OBJ text model into a binary geometry record. ReadObjFile scans the text
 * into deduplicated positions, texture coordinates and normals, numbers their components through
 * one shared table of distinct floats, and fan-triangulates the faces.
 * ParseFacesToVerticesAndIndex then maps each face corner from OBJ's 1-based references to those
 * deduplicated numbers and merges identical corners into a vertex list plus an index list.
 * WriteData emits the header, the float table, the vertices, the indices, optional submeshes and
 * collision data. The float table passed to WriteData must be the one every list was built with,
 * because every written vertex part is a position in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BELRIRA.Core.FileSystem.Processors.ModelSupport
{
    using Core.Data;
    using Core.IO;
    using Assets.Geometry;

    internal class ObjParserAndWriter
    {
        /// <summary>
        /// Stores 2D values as pairs of float-table numbers. Vertexes maps each distinct pair to
        /// its number, and Indexes keeps one entry per Add call in input order, so entry k-1 gives
        /// the deduplicated number of the k-th OBJ "vt" line.
        /// </summary>
        internal class IndexedV2List
        {
            internal readonly Dictionary<VertexIndex2, int> Vertexes = new Dictionary<VertexIndex2, int>();
            internal readonly List<int> Indexes = new List<int>();

            internal void Add(Dictionary<float, int> vlib, BelriraVector2 value)
            {
                // Example: adding (0.5, 0.5) and then (0.5, 1) to an empty float table gives pairs
                // (0,0) and (0,1), numbers 0 and 1, and Indexes [0,1]. Adding (0.5, 0.5) again
                // appends 0 to Indexes.
                var vertex = new VertexIndex2(OptimizeFloat(vlib, value.X), OptimizeFloat(vlib, value.Y));
                if (Vertexes.TryGetValue(vertex, out var index))
                {
                    Indexes.Add(index); //< append index of existing vertex
                    return;
                }

                Vertexes.Add(vertex, Vertexes.Count); //< add new vertex
                Indexes.Add(Vertexes.Count - 1); //< append index of new vertex
            }

            /// <summary>
            /// Callers index this list with the numbers stored as dictionary values.
            /// </summary>
            internal List<VertexIndex2> GetVertexList()
            {
                return new List<VertexIndex2>(Vertexes.Keys);
            }
        }

        /// <summary>
        /// The three-component counterpart, used for positions, normals and collision points. Entry
        /// k-1 of Indexes gives the number of the k-th matching OBJ line.
        /// </summary>
        internal class IndexedV3List
        {
            internal readonly Dictionary<VertexIndex3, int> Vertexes = new Dictionary<VertexIndex3, int>();
            internal readonly List<int> Indexes = new List<int>();

            internal void Add(Dictionary<float, int> vlib, BelriraVector3 value)
            {
                var vertex = new VertexIndex3(OptimizeFloat(vlib, value.X), OptimizeFloat(vlib, value.Y), OptimizeFloat(vlib, value.Z));
                if (Vertexes.TryGetValue(vertex, out int index))
                {
                    Indexes.Add(index); //< append index of existing vertex
                    return;
                }

                Vertexes.Add(vertex, Vertexes.Count); //< add new vertex
                Indexes.Add(Vertexes.Count - 1); //< append index of new vertex
            }

            internal List<VertexIndex3> GetVertexList()
            {
                return new List<VertexIndex3>(Vertexes.Keys);
            }
        }

        /// <summary>
        /// A pair of integer references whose equality compares both fields; the hash only spreads
        /// them, and collisions are settled by Equals.
        /// </summary>
        internal struct VertexIndex2
        {
            internal readonly int VA;
            internal readonly int VB;

            internal VertexIndex2(int va, int vb)
            {
                VA = va;
                VB = vb;
            }

            public override string ToString()
            {
                return string.Format("{0}/{1}", VA, VB);
            }

            public override bool Equals(object obj)
            {
                if (!(obj is VertexIndex2))
                    return false;
                var v = (VertexIndex2)obj;
                if (v.VA != VA || v.VB != VB)
                    return false;
                return true;
            }

            /// <summary>
            /// VB is shifted 16 bits and added, e.g. (3,2) hashes to 3 + 131072 = 131075.
            /// </summary>
            public override int GetHashCode()
            {
                return VA + (VB << 16);
            }
        }

        /// <summary>
        /// Holds either three float-table numbers or a face corner's position, texture and normal
        /// references, depending on where it is used.
        /// </summary>
        internal struct VertexIndex3
        {
            internal readonly int VA;
            internal readonly int VB;
            internal readonly int VC;

            internal VertexIndex3(int va, int vb, int vc)
            {
                VA = va;
                VB = vb;
                VC = vc;
            }

            public override string ToString()
            {
                return string.Format("{0}/{1}/{2}", VA, VB, VC);
            }

            public override bool Equals(object obj)
            {
                if (!(obj is VertexIndex3))
                    return false;
                var v = (VertexIndex3)obj;
                if (v.VA != VA || v.VB != VB || v.VC != VC)
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                // Example: (1,2,3) hashes to 1 + 2048 + 3145728 = 3147777.
                return VA + (VB << 10) + (VC << 20);
            }
        }

        /// <summary>
        /// One triangle of three corners. Equality depends on corner order but the XOR hash does
        /// not, so rotated triangles share a hash yet compare unequal.
        /// </summary>
        internal struct Face
        {
            internal readonly VertexIndex3 V0;
            internal readonly VertexIndex3 V1;
            internal readonly VertexIndex3 V2;

            internal Face(VertexIndex3 v0, VertexIndex3 v1, VertexIndex3 v2)
            {
                V0 = v0;
                V1 = v1;
                V2 = v2;
            }

            public override string ToString()
            {
                return string.Format("{0} {1} {2}", V0, V1, V2);
            }

            public override bool Equals(object obj)
            {
                if (!(obj is Face))
                    return false;
                var f = (Face)obj;
                if (!f.V0.Equals(V0) || !f.V1.Equals(V1) || !f.V2.Equals(V2))
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                return V0.GetHashCode() ^ V1.GetHashCode() ^ V2.GetHashCode();
            }
        }

        /// <summary>
        /// Reads the whole file and then runs the three stages in order, since each later stage
        /// depends on the tables built by ReadObjFile. Only the given options affect UV flips and
        /// collision; textures, submeshes and separate collision data stay at WriteData's defaults.
        /// </summary>
        internal static void ReadObjFileAndWriteBelriraGeometry(IWriter writer, string filename, string filepath, GcgOptions options, uint flags)
        {
            // read data
            var data = File.ReadAllBytes(filepath);

            // create lookup table
            ReadObjFile(filepath, data, options, out Dictionary<float, int> vlib, out IndexedV3List vpos, out IndexedV2List vtex, out IndexedV3List vnrm, out List<Face> faces);

            // reassemble faces
            ParseFacesToVerticesAndIndex(faces, vpos, vtex, vnrm, out List<VertexIndex3> vertices, out List<int> index);

            // write raw data
            WriteData(writer, filename, flags, vlib, vpos, vtex, vnrm, vertices, index, options);
        }

        /// <summary>
        /// Handles one record per line. A recognised prefix must be followed by parsable values;
        /// otherwise the scanner rewinds to the line start and the method throws, quoting 20
        /// characters from there. Lines that are not blank and do not start with '#', "v ", "vt ",
        /// "vn ", "s " or "f " are rejected the same way.
        /// </summary>
        private static void ReadObjFile(string filename, byte[] data, GcgOptions options, out Dictionary<float, int> vlib, out IndexedV3List vpos, out IndexedV2List vtex, out IndexedV3List vnrm, out List<Face> faces)
        {
            var file = new StringScanner(data);
            vlib = new Dictionary<float, int>();
            vpos = new IndexedV3List();
            vtex = new IndexedV2List();
            vnrm = new IndexedV3List();
            faces = new List<Face>();

            while (!file.IsAtEnd)
            {
                if (file.MatchEOL(false))
                    continue;

                if (file.Match('#'))
                {
                    file.ConsumeLine();
                    continue;
                }

                var pos = file.Index;
                bool wasRead = false;
                // The trailing space in each prefix keeps "v " from matching "vt" and "vn" lines.
                if (file.Match("v "))
                {
                    if (ReadVector3(file, out BelriraVector3 value))
                    {
                        vpos.Add(vlib, value);
                        wasRead = true;
                    }
                }
                else if (file.Match("vt "))
                {
                    if (ReadVector2(file, out BelriraVector2 value))
                    {
                        // The flips mirror a coordinate within 0..1 before deduplication; for
                        // example, a Y of 0.25 becomes 0.75 with FlipUVY.
                        if (options.HasFlag(GcgOptions.FlipUVX))
                            value = new BelriraVector2(1f - value.X, value.Y);
                        if (options.HasFlag(GcgOptions.FlipUVY))
                            value = new BelriraVector2(value.X, 1f - value.Y);

                        vtex.Add(vlib, value);
                        wasRead = true;
                    }
                }
                else if (file.Match("vn "))
                {
                    if (ReadVector3(file, out BelriraVector3 value))
                    {
                        vnrm.Add(vlib, value);
                        wasRead = true;
                    }
                }
                else if (file.Match("s "))
                {
                    // ignored
                    if (file.Match("off"))
                    {
                        wasRead = true;
                    }
                    else
                    {
                        // A numbered smoothing group is read and dropped; any value after "s "
                        // other than "off" or a number is an error.
                        if (file.MatchNumber(out int _, false))
                        {
                            wasRead = true;
                        }
                    }
                }
                else if (file.Match("f "))
                {
                    // Requires at least three corners separated by single spaces. Further corners
                    // are fanned around the first, so "f a b c d e" yields (a,b,c), (a,c,d) and
                    // (a,d,e).
                    if (ReadVertex(file, out VertexIndex3 v0) &&
                        file.Match(' ') &&
                        ReadVertex(file, out VertexIndex3 v1) &&
                        file.Match(' ') &&
                        ReadVertex(file, out VertexIndex3 v2))
                    {
                        faces.Add(new Face(v0, v1, v2));

                        wasRead = true;

                        while (file.Match(' ') && ReadVertex(file, out VertexIndex3 v3))
                        {
                            v1 = v2;
                            v2 = v3;

                            faces.Add(new Face(v0, v1, v2));
                        }
                    }
                }

                if (!wasRead)
                {
                    file.Index = pos;
                    throw new Exception($"ObjProcessor: unknown data at string '{file.Advance(20)}' in file '{filename}'.");
                }

                file.ConsumeLine();
            }

            // unwelded faces refer to texture coordinate 1, provide a default one if the file has none
            if (vtex.Indexes.Count == 0)
                vtex.Add(vlib, new BelriraVector2(0f, 0f));
        }

        /// <summary>
        /// Accepts corners in the form p/t/n. Otherwise the fallback reads one more '/' and a
        /// normal and pairs them with the position already read and texture reference 1, which
        /// covers corners written as p//n. A bare position fails the face.
        /// </summary>
        private static bool ReadVertex(StringScanner file, out VertexIndex3 vertex)
        {
            if (file.MatchNumber(out int v0, false) &&
                file.Match('/') && file.MatchNumber(out int v1, false) &&
                file.Match('/') && file.MatchNumber(out int v2, false))
            {
                vertex = new VertexIndex3(v0, v1, v2);
                return true;
            }

            // unwelded
            if (file.Match('/') && file.MatchNumber(out int v2a, false))
            {
                vertex = new VertexIndex3(v0, 1, v2a);
                return true;
            }

            vertex = default;
            return false;
        }

        /// <summary>
        /// The two components must be separated by exactly one space; any other spacing fails the
        /// read, and the line is reported as unknown data.
        /// </summary>
        private static bool ReadVector2(StringScanner file, out BelriraVector2 value)
        {
            if (file.MatchFloat(out float x) && file.Match(' ') && file.MatchFloat(out float y))
            {
                value = new BelriraVector2(x, y);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// The same single-space rule applies to all three components.
        /// </summary>
        private static bool ReadVector3(StringScanner file, out BelriraVector3 value)
        {
            if (file.MatchFloat(out float x) && file.Match(' ') && file.MatchFloat(out float y) && file.Match(' ') && file.MatchFloat(out float z))
            {
                value = new BelriraVector3(x, y, z);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Walks every face corner in order. Corners that resolve to the same position, texture and
        /// normal numbers share one vertex, and each face adds three entries to the index. For
        /// example, two triangles sharing an edge give 4 vertices and 6 indices.
        /// </summary>
        internal static void ParseFacesToVerticesAndIndex(List<Face> faces, IndexedV3List vs, IndexedV2List vt, IndexedV3List vn, out List<VertexIndex3> vertices, out List<int> index)
        {
            var verticesForIndexing = new Dictionary<VertexIndex3, int>();
            index = new List<int>();
            for (int i = 0; i < faces.Count; i++)
            {
                ParseFaces_AddIndexToVertexIfVertexInListOtherwiseAddVertexToVerticesAndIndex(faces[i].V0, vs, vt, vn, verticesForIndexing, index);
                ParseFaces_AddIndexToVertexIfVertexInListOtherwiseAddVertexToVerticesAndIndex(faces[i].V1, vs, vt, vn, verticesForIndexing, index);
                ParseFaces_AddIndexToVertexIfVertexInListOtherwiseAddVertexToVerticesAndIndex(faces[i].V2, vs, vt, vn, verticesForIndexing, index);
            }

            // Sorting by the assigned number turns the dictionary back into a list in which
            // position i holds vertex i, matching the values stored in index.
            vertices = verticesForIndexing.OrderBy(d => d.Value).Select(d => d.Key).ToList();
        }

        /// <summary>
        /// Vertex numbers start at 0 and follow the order of first appearance.
        /// </summary>
        private static void ParseFaces_AddIndexToVertexIfVertexInListOtherwiseAddVertexToVerticesAndIndex(VertexIndex3 v, IndexedV3List vs, IndexedV2List vt, IndexedV3List vn, Dictionary<VertexIndex3, int> vertices, List<int> index)
        {
            var rv = GetOptimizedVertexIndex3(v, vs, vt, vn);

            if (vertices.TryGetValue(rv, out int j))
            {
                index.Add(j);
                return;
            }

            vertices.Add(rv, vertices.Count); //add new vertex
            index.Add(vertices.Count - 1); //append index of new vertex
        }

        private static VertexIndex3 GetOptimizedVertexIndex3(VertexIndex3 v, IndexedV3List vs, IndexedV2List vt, IndexedV3List vn)
        {
            // OBJ references are 1-based, hence the -1; a reference of 0 or one beyond the lists
            // throws. Every corner needs a normal, because only texture coordinates receive a
            // default entry.
            return new VertexIndex3(vs.Indexes[v.VA - 1], vt.Indexes[v.VB - 1], vn.Indexes[v.VC - 1]);
        }

        /// <summary>
        /// Writes the fields in a fixed order. Optional arguments take effect only when supplied;
        /// without them the record has no effect name, no textures and no submeshes, uses a
        /// computed bounding box, and includes collision only when CreateCollisionFromGeometry is
        /// set.
        /// </summary>
        internal static void WriteData(IWriter writer, string filename, uint flags, Dictionary<float, int> vlib, IndexedV3List vpos, IndexedV2List vtex, IndexedV3List vnrm, List<VertexIndex3> vertices, List<int> index, GcgOptions options, IndexedV3List vcol = null, short[] vci = null, string[] texturePaths = null, string effectName = null, BelriraGeometrySubmesh[] submeshes = null, float[] boundingbox = null)
        {
            // setup data
            var vs = vpos.GetVertexList();
            var vt = vtex.GetVertexList();
            var vn = vnrm.GetVertexList();
            // The floats ordered by their assigned numbers, so vlibsorted[n] is the float numbered
            // n. This is the table written below and the one used for bounding boxes.
            var vlibsorted = vlib.OrderBy(x => x.Value).Select(x => x.Key).ToArray();

            // begin external
            // unprocessed data
            writer.WriteFourBytes("XPTg");
            writer.Write7BitInt(3); //< version

            writer.Write(flags);
            writer.WriteAsciiPrefix(filename); // name

            // not serialized
            writer.Write7BitInt(0); // zero references

            // not serialized
            if (effectName != null)
            {
                writer.Write(true);
                writer.WriteAsciiPrefix(effectName);
            }
            else
            {
                writer.Write(false);
            }

            // not serialized
            writer.Write(false); // don't include custom effect data

            // texture paths
            if (texturePaths != null && texturePaths.Length != 0)
            {
                writer.Write(true);
                writer.Write7BitInt(texturePaths.Length);
                for (int i = 0; i < texturePaths.Length; i++)
                {
                    writer.WriteAsciiPrefix(texturePaths[i]);
                }
            }
            else
            {
                writer.Write(false);
            }

            if (boundingbox == null)
            {
                // Computed from the deduplicated positions when the caller supplies none: six
                // floats, the minimum x, y and z followed by the maximum x, y and z.
                GetBoundingBox(vlibsorted, vpos, out boundingbox);
            }

            // Always true, so exactly boundingbox.Length floats follow; a box supplied by the
            // caller is written as given.
            writer.Write(true); // include bounding or not
            for (int i = 0; i < boundingbox.Length; i++)
            {
                writer.Write(boundingbox[i]);
            }

            // unpacked data
            writer.Write7BitInt(5); // section count
            writer.Write7BitInt(1); // section 1 (vertex data)

            // start of v2
            writer.Write7BitInt(vlib.Count);
            // The float table is written in number order, so each float reference written later is
            // a position in this list.
            foreach (var v in vlibsorted)
            {
                writer.Write(v);
            }

            // Each vertex then writes eight integers: three float references for the position, two
            // for the texture coordinate and three for the normal.
            writer.Write7BitInt(vertices.Count);

            foreach (var v in vertices)
            {
                WriteDataIndexedFaceTri(writer, v, vpos, vtex, vnrm, vs, vt, vn);
            }
            // end of v2

            writer.Write7BitInt(index.Count);
            // Each index refers to a vertex in the list just written.
            foreach (var v in index)
            {
                writer.Write7BitInt(v);
            }

            if (submeshes != null && submeshes.Length != 0)
            {
                writer.Write7BitInt(submeshes.Length);
                for (int i = 0; i < submeshes.Length; i++)
                {
                    writer.Write7BitInt(submeshes[i].IndexStart);
                    writer.Write7BitInt(submeshes[i].IndexCount);
                    writer.Write7BitInt((int)submeshes[i].RenderFlags);
                    writer.Write7BitInt(submeshes[i].TextureIndex0);
                    writer.Write7BitInt(submeshes[i].TextureIndex1);
                }
            }
            else
            {
                // A zero count stands for no submeshes.
                writer.Write7BitInt(0);
            }

            // TwoSided is the only option that sets a collision flag.
            int collisionFlags = (options.HasFlag(GcgOptions.TwoSided)) ? 1 : 0;
            writer.Write7BitInt(collisionFlags);

            // Without separate collision data and without CreateCollisionFromGeometry, the record
            // ends with a zero collision kind.
            if (vcol == null || vci == null)
            {
                if (!options.HasFlag(GcgOptions.CreateCollisionFromGeometry))
                {
                    writer.Write7BitInt(0); // no collision here
                    return;
                }
            }

            // Separate collision data writes its own bounding box, then its distinct points as
            // float references, then each triangle index translated through vcol.Indexes.
            if (vcol != null && vci != null)
            {
                writer.Write7BitInt(1); // one means static

                var csvs = vcol.GetVertexList();
                
                GetBoundingBox(vlibsorted, vcol, out float[] bb6);
                for (int i = 0; i < bb6.Length; i++)
                {
                    writer.Write(bb6[i]);
                }

                writer.Write7BitInt(csvs.Count);
                foreach (var v in csvs)
                {
                    writer.Write7BitInt(v.VA);
                    writer.Write7BitInt(v.VB);
                    writer.Write7BitInt(v.VC);
                }

                writer.Write7BitInt(vci.Length);
                foreach (var i in vci)
                {
                    // vci holds 16-bit values in a signed array, so adding 65536 recovers indices
                    // above 32767; for example, -1 becomes 65535 and -32768 becomes 32768.
                    if (i < 0)
                    {
                        var i16bit = i + 65536;
                        var j = vcol.Indexes[i16bit];
                        writer.Write7BitInt(j);
                    }
                    else
                    {
                        var j = vcol.Indexes[i];
                        writer.Write7BitInt(j);
                    }
                }
            }
            else
            {
                // Collision built from render geometry reuses the position list. Each render index
                // is turned into the position number of its vertex, so corners that differ only in
                // texture or normal collapse to one point.
                if (options.HasFlag(GcgOptions.CreateCollisionFromGeometry))
                {
                    writer.Write7BitInt(1); // one means static

                    GetBoundingBox(vlibsorted, vpos, out float[] bb6);
                    for (int i = 0; i < bb6.Length; i++)
                    {
                        writer.Write(bb6[i]);
                    }

                    writer.Write7BitInt(vs.Count);
                    foreach (var v in vs)
                    {
                        writer.Write7BitInt(v.VA);
                        writer.Write7BitInt(v.VB);
                        writer.Write7BitInt(v.VC);
                    }

                    writer.Write7BitInt(index.Count);
                    foreach (var i in index)
                    {
                        var v = vertices[i];
                        writer.Write7BitInt(v.VA);
                    }
                }
                else
                {
                    throw new Exception("ObjParserAndWriter: no collision data for " + filename);
                }
            }
        }

        /// <summary>
        /// Starts from extreme values so that the first point replaces them; an empty list leaves
        /// MaxValue minimums and MinValue maximums. Each component is looked up in the float table
        /// by its reference.
        /// </summary>
        private static void GetBoundingBox(float[] vlibsorted, IndexedV3List vs, out float[] box)
        {
            box = new float[6];
            box[0] = float.MaxValue;
            box[1] = float.MaxValue;
            box[2] = float.MaxValue;

            box[3] = float.MinValue;
            box[4] = float.MinValue;
            box[5] = float.MinValue;

            foreach (var v in vs.Vertexes.Keys)
            {
                var vertex = new BelriraVector3(vlibsorted[v.VA], vlibsorted[v.VB], vlibsorted[v.VC]);
                if (vertex.X < box[0])
                {
                    box[0] = vertex.X;
                }

                if (vertex.Y < box[1])
                {
                    box[1] = vertex.Y;
                }

                if (vertex.Z < box[2])
                {
                    box[2] = vertex.Z;
                }

                if (vertex.X > box[3])
                {
                    box[3] = vertex.X;
                }

                if (vertex.Y > box[4])
                {
                    box[4] = vertex.Y;
                }

                if (vertex.Z > box[5])
                {
                    box[5] = vertex.Z;
                }
            }
        }

        /// <summary>
        /// Turns one merged vertex, made of position, texture and normal numbers, into eight float
        /// references by looking each part up in the deduplicated lists; the vs, vt and vn
        /// parameters are not read.
        /// </summary>
        internal static void WriteDataIndexedFaceTri(IWriter writer, VertexIndex3 tri, IndexedV3List vs, IndexedV2List vt, IndexedV3List vn, List<VertexIndex3> listVs, List<VertexIndex2> listVt, List<VertexIndex3> listVn)
        {
            var tvs = listVs[tri.VA];
            var tvt = listVt[tri.VB];
            var tvn = listVn[tri.VC];

            writer.Write7BitInt(tvs.VA);
            writer.Write7BitInt(tvs.VB);
            writer.Write7BitInt(tvs.VC);

            writer.Write7BitInt(tvt.VA);
            writer.Write7BitInt(tvt.VB);

            writer.Write7BitInt(tvn.VA);
            writer.Write7BitInt(tvn.VB);
            writer.Write7BitInt(tvn.VC);
        }

        /// <summary>
        /// Numbers each distinct float in order of first appearance; for example, 1, 2, 1 gives 0,
        /// 1, 0 and a table of two entries. Keys match by float equality, so values differing only
        /// in the last bit get separate numbers.
        /// </summary>
        internal static int OptimizeFloat(Dictionary<float, int> vlib, float value)
        {
            if (vlib.TryGetValue(value, out int index))
            {
                return index;
            }

            index = vlib.Count;
            vlib.Add(value, index);
            return index;
        }
    }
}
