/*
 * Loads sprite textures from the packed file system or from caller-supplied pixel buffers, caches
 * them in a static dictionary keyed by a type bit combined with the CRC32 of the path, and hands
 * out sub-rectangle views of them. FromFile and FromLoadFunctionRef check BelriraTextureCache
 * first, and only on a miss do they decode, upload and insert. FromFile also reads a sibling .txt
 * manifest into named UV rectangles. BelriraTextureLocal wraps a parent texture with its own size,
 * UV and offsets and forwards every lookup to that parent. Entries leave the cache only through
 * GC_Collect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Core;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BELRIRA.Assets
{
    public class BelriraTexture : Texture2D, IBelriraTexture
    {
        /// <summary>
        /// Shared 1x1 fallbacks built once by the static constructor. They carry key 0 and are
        /// never passed to BelriraTextureCache.Set, so GC_Collect cannot drop them.
        /// </summary>
        internal static BelriraTexture PixelOpaque { get; private set; }
        internal static BelriraTexture PixelEmpty { get; private set; }

        /// <summary>
        /// Runs on first use of the type and needs CoreKernel already registered with
        /// CoreBusServices, because both pixels are uploaded to its GraphicsDevice.
        /// </summary>
        static BelriraTexture()
        {
            var gd = CoreBusServices.Get<CoreKernel>().GraphicsDevice;

            PixelOpaque = new BelriraTexture("pixel-opaque", 0, gd, 1, 1, new[] { Color.White });
            PixelEmpty = new BelriraTexture("pixel-transparent", 0, gd, 1, 1, new[] { Color.Transparent });

        }

        //  Manage texture cache here.
        const long KeyTypeRaw = 0x1000000000000000;
        /// <summary>
        /// Each key type sets its own high bit, which is ORed with the path checksum, so one path
        /// cached through FromFile and through FromLoadFunctionRef gets keys that differ in that
        /// bit.
        /// </summary>
        const long KeyTypeMeta = 0x2000000000000000;
        const long KeyTypeData = 0x4000000000000000;

        // First-generation key inside the Texture Cache
        public long Key;

        // TextureCache last used timestamp for garbage collection purposes.
        public long GC_LastReferenced;

        /// <summary>
        /// Lowercases and turns forward slashes into backslashes, so 'UI/Icons.png' and
        /// 'ui\icons.png' hash to the same cache key. Null passes through as null.
        /// </summary>
        internal static string TransformFilePath(string path)
        {
            return path?.ToLowerInvariant().Replace('/', '\\');
        }

        /// <summary>
        /// Returns decoded 32-bit pixels with width and height set, or null with both left at 0
        /// when the file system service is absent or has no such file. Decoder failures are
        /// rethrown with the path in the message and the original exception as inner exception.
        /// </summary>
        internal static uint[] FromFile(string texturePath, out int width, out int height)
        {
            width = height = 0;
            var fileBytes = CoreBusServices.Get<LPKFileSystem>()?.GetFileBytes(texturePath);
            if (fileBytes == null) { return null; }

            try
            {
                return BelriraTextureDecoder.Decode(fileBytes, out width, out height);
            }
            catch (Exception e)
            {
                throw new Exception($"BelriraTexture: error loading {texturePath}: {e.Message}", e);
            }
        }

        /// <summary>
        /// A cache hit returns the existing texture, so only the first load of a path reads the
        /// file, uploads it, reads the .txt manifest and honours generatePickData. With localName
        /// set, the named sprite is returned instead, which throws if no manifest row has that
        /// name. A missing file returns null unless throwOnMissingTexture is set.
        /// </summary>
        internal static IBelriraTexture FromFile(string texturePath, string localName = null, bool generatePickData = false, bool throwOnMissingTexture = false)
        {
            if(texturePath == null) { return null; }

            texturePath = TransformFilePath(texturePath);

            var key = KeyTypeRaw | CRC32.ComputeChecksum(texturePath);

            if (BelriraTextureCache.Get(key, out var texture))
            {
                return localName == null ? texture : texture.GetNamedLocalTexture(localName);
            }

            var textureData = FromFile(texturePath, out int w, out int h);
            if(textureData == null)
            {
                if (throwOnMissingTexture) { throw new Exception("Texture is null: " + texturePath); }
                return null;
            }

            var coreKernel = CoreBusServices.Get<CoreKernel>();
            texture = new BelriraTexture(texturePath, key, coreKernel.GraphicsDevice, w, h);
            texture.SetData(textureData, 0, w * h);

            if (generatePickData)
            {
                texture.SetPickData(textureData);
            }

            // Inserted before the manifest is parsed. SetUVs then fills the same cached instance,
            // so later cache hits see the named sprites.
            BelriraTextureCache.Set(key, texture);

            // Path.ChangeExtension turns 'ui\icons.png' into 'ui\icons.txt'. A texture without
            // that file simply has no named sprites.
            var coordinates = CoreBusServices.Get<LPKFileSystem>().GetFileBytes(Path.ChangeExtension(texturePath, ".txt"));
            if(coordinates != null)
            {
                texture.SetUVs(coordinates);
            }

            return localName == null ? texture : texture.GetNamedLocalTexture(localName);
        }

        /// <summary>
        /// Keys on the path as given, without TransformFilePath, so case or slash differences make
        /// separate entries. getData runs only on a cache miss, and a null or empty path returns
        /// PixelOpaque without calling it. Returned content with no data, such as
        /// BelriraTextureLoadFunctionRef.Null, throws.
        /// </summary>
        internal static BelriraTexture FromLoadFunctionRef(string texturePath, Func<BelriraTextureLoadFunctionRef> getData)
        {
            if(string.IsNullOrEmpty(texturePath)) { return PixelOpaque; }

            var key = KeyTypeData | CRC32.ComputeChecksum(texturePath);

            if (BelriraTextureCache.Get(key, out var texture))
            {
                return texture;
            }

            var loadRef = getData();
            if(loadRef.Data == null)
            {
                throw new Exception($"BelriraTexture.FromLoadFunctionRef: texture data for path '{texturePath}' is null.");
            }

            var coreKernel = CoreBusServices.Get<CoreKernel>();
            texture = new BelriraTexture(texturePath, key, coreKernel.GraphicsDevice, loadRef.Width, loadRef.Height);

            // Element counts differ by type: a 16x16 texture takes 256 uint or Color values but
            // 1024 bytes, four per pixel.
            if (loadRef.Data is Color[]) { texture.SetData(loadRef.Data as Color[], 0, loadRef.Width * loadRef.Height); }
            else if (loadRef.Data is uint[]) { texture.SetData(loadRef.Data as uint[], 0, loadRef.Width * loadRef.Height); }
            else if (loadRef.Data is byte[]) { texture.SetData(loadRef.Data as byte[], 0, loadRef.Width * loadRef.Height * 4); }

            BelriraTextureCache.Set(key, texture);

            return texture;
        }

        /// <summary>
        /// One manifest row: the lowercased sprite name, its pixel size, its UV rectangle as (left,
        /// top, right, bottom) fractions, and its top-left draw offset.
        /// </summary>
        class BelriraTextureLocalData
        {
            readonly internal string Name;
            readonly internal int Width, Height;
            readonly internal Vector4 UV;
            readonly internal int OffsetX, OffsetY;

            internal BelriraTextureLocalData(string name, int width, int height, Vector4 uv, int offsetX, int offsetY)
            {
                Name = name.ToLowerInvariant();
                Width = width;
                Height = height;
                UV = uv;
                OffsetX = offsetX;
                OffsetY = offsetY;
            }

            public override string ToString()
            {
                return $"{Name} = {UV}";
            }
        }

        /// <summary>
        /// Without local data the texture reports itself as one full sprite: UV (0,0,1,1), its own
        /// size and zero offsets.
        /// </summary>
        public Vector4 LocalUV { get { if (!_HasLocalData) { return new Vector4(0, 0, 1, 1); } return _LocalUV; } }
        public int LocalWidth { get { if (!_HasLocalData) { return Width; } return _LocalWidth; } }
        public int LocalHeight { get { if (!_HasLocalData) { return Height; } return _LocalHeight; } }
        public int LocalOffsetX { get { if (!_HasLocalData) { return 0; } return _LocalOffsetX; } }
        public int LocalOffsetY { get { if (!_HasLocalData) { return 0; } return _LocalOffsetY; } }
        public BelriraTexture Texture { get { return this; } }

        readonly bool _HasLocalData;
        readonly Vector4 _LocalUV = Vector4.Zero;
        List<BelriraTextureLocalData> _Locals;
        readonly int _LocalWidth, _LocalHeight, _LocalOffsetX, _LocalOffsetY;
        /// <summary>
        /// One opacity bit per pixel, packed 32 to a uint. _PickStride is the number of uints in
        /// each row.
        /// </summary>
        uint[] _PickData;
        int _PickStride;

        /// <summary>
        /// Creates a Color surface without mipmaps. Optional initial pixels must be exactly uint[]
        /// or Color[]; any other type throws after the GPU texture already exists.
        /// </summary>
        internal BelriraTexture(string name, long key, GraphicsDevice graphicsDevice, int width, int height, object textureData = null)
            : base(graphicsDevice, width, height, false, SurfaceFormat.Color)
        {
            this.Name = name;
            this.Key = key;

            if(textureData != null)
            {
                if(textureData.GetType() == typeof(uint[]))
                {
                    SetData((uint[])textureData);
                }
                else if(textureData.GetType() == typeof(Color[]))
                {
                    SetData((Color[])textureData);
                }
                else
                {
                    throw new Exception(string.Format($"Unknown texture format for {nameof(BelriraTexture)}.{nameof(textureData)}: {textureData.GetType()}"));
                }
            }
        }

        /// <summary>
        /// Return true if this pixel is not transparent.
        /// </summary>
        internal bool PickPixel(int x, int y)
        {
            // Only textures loaded with generatePickData have the mask. Pixel x of row y is bit
            // x%32 of uint y*_PickStride + (x>>5); for x=37 that is bit 5 of the row's second
            // uint.
            if (_PickData == null) { throw new Exception($"BelriraTexture.IsOpaquePixel: No support for pixel picking for texture '{Name}'."); }

            var offset = y * _PickStride + (x >> 5);
            var position = x % 32;
            if ((_PickData[offset] & (1 << position)) == 0) { return false; }

            return true;
        }

        void SetPickData(uint[] textureData)
        {
            // Rounds Width up to whole uints: a width of 40 gives 1 + 1 = 2 per row, and a width
            // of 64 gives exactly 2.
            _PickStride = (Width >> 5) + ((Width % 32 != 0) ? 1 : 0);
            _PickData = new uint[Height * _PickStride];

            uint pd = 0;
            for (var row = 0; row < Height; row++)
            {
                for (var chunk = 0; chunk < _PickStride; chunk++)
                {
                    for (var i = 0; i < 32 && chunk * 32 + i < Width; i++)
                    {
                        // Only a full 0xFF alpha counts, so semi-transparent pixels are never
                        // pickable.
                        if ((textureData[row * Width + chunk * 32 + i] & 0xFF000000) == 0xFF000000)
                        {
                            pd |= (uint)(1 << i);
                        }
                    }
                    _PickData[row * _PickStride + chunk] = pd;
                    pd = 0;
                }
            }
        }

        public void SaveAsPng(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                SaveAsPng(stream, Width, Height);
            }
        }

        public override string ToString()
        {
            return $"{LocalWidth}x{LocalHeight} ({LocalUV})";
        }

        /// <summary>
        /// Each CSV row names a sprite by path and gives its pixel rectangle, which becomes UVs as
        /// fractions of the texture size. In a 128x64 texture, x=32, y=0, width=16, height=16 gives
        /// (0.25, 0, 0.375, 0.25). Rows are appended in file order, and GetNamedLocalTextureArray
        /// depends on that order. Offsets are read only when both offset columns exist.
        /// </summary>
        void SetUVs(byte[] spriteManifest)
        {
            var csv = CsvReaderEx.Open(string.Empty, spriteManifest, 0, 1, ',');

            //  Check for offsets
            var hasOffsets = csv.Fields.Contains("xoffset") && csv.Fields.Contains("yoffset");

            // The do/while reads the row the reader starts on before calling Advance, so a
            // manifest with a single data row still yields one sprite.
            do
            {
                var path = csv.GetString("path");

                //  order: path, x, y, width, height ,xoff, yoff
                var x = csv.GetInt("x");
                var y = csv.GetInt("y");
                var w = csv.GetInt("width");
                var h = csv.GetInt("height");

                //  Offsets are applied to local UV sprite offset
                //  relative to top-left. Right and bottom offsets
                //  are calculated already by the UV mapping.
                var xo = hasOffsets ? csv.GetInt("xoffset") : 0;
                var yo = hasOffsets ? csv.GetInt("yoffset") : 0;

                if (_Locals == null)
                {
                    _Locals = new List<BelriraTextureLocalData>();
                }

                _Locals.Add(new BelriraTextureLocalData(path, w, h, new Vector4((float)x / Width, (float)y / Height, (float)(x + w) / Width, (float)(y + h) / Height), xo, yo));
            }
            while (csv.Advance());
        }

        /// <summary>
        /// Any component above 1 marks the vector as pixels (x, y, width, height) rather than UV
        /// corners. On a 128x64 texture, (16, 8, 32, 32) becomes (0.125, 0.125, 0.375, 0.625), and
        /// insetTexel pulls each edge 0.005 inward. Vectors with every component at or below 1 pass
        /// through unchanged.
        /// </summary>
        public IBelriraTexture GetLocalTexture(int width, int height, Vector4 uv, bool insetTexel = false)
        {
            //  crunch UVs if they are 0<=x<=width/height
            float t = insetTexel ? 0.005f : 0.0f;
            if (uv.X > 1.0f || uv.Y > 1.0f || uv.Z > 1.0f || uv.W > 1.0f)
            {
                uv = new Vector4(uv.X / Width + t, uv.Y / Height + t, (uv.X + uv.Z) / Width - t, (uv.Y + uv.W) / Height - t);
            }

            return new BelriraTextureLocal(this, width, height, uv);
        }

        public IBelriraTexture GNLT(string name)
        {
            return GetNamedLocalTexture(name);
        }

        public IBelriraTexture[] GNLTA(string name, int size)
        {
            return GetNamedLocalTextureArray(name, size);
        }

        /// <summary>
        /// Matching ignores case because both stored and requested names are lowercased. With
        /// duplicate names, the first manifest row wins.
        /// </summary>
        public IBelriraTexture GetNamedLocalTexture(string name)
        {
            if (_Locals == null) { throw new Exception("Requested sprite named '" + name + "' but this texture has no UV data."); }

            var data = _Locals.Where(d => d.Name == name.ToLowerInvariant()).FirstOrDefault();
            if(data == null) { throw new Exception("Requested sprite named '" + name + "' but this texture does not have UVs with that name."); }

            return new BelriraTextureLocal(this, data.Width, data.Height, data.UV, data.OffsetX, data.OffsetY);
        }

        /// <summary>
        /// Returns size sprites from consecutive manifest rows, starting at the named one. With the
        /// name at index 5 of 7 rows, size 3 would need row 7 and throws, while size 2 succeeds. A
        /// size of 0 returns an empty array.
        /// </summary>
        public IBelriraTexture[] GetNamedLocalTextureArray(string name, int size)
        {
            if (_Locals == null) { throw new Exception("Requested sprite named '" + name + "' but this texture has no UV data."); }

            int index = _Locals.FindIndex(d => d.Name == name.ToLowerInvariant());
            if (index == -1)
            {
                throw new Exception("Requested sprite array named '" + name + "' but this texture does not have UVs with that name.");
            }
            else if (size > 1 && index + (size - 1) >= _Locals.Count)
            {
                throw new Exception($"Requested sprite array named '{name}' of size '{size}' but this texture does not have sufficient local data.");
            }

            var r = new IBelriraTexture[size];
            for (int i = 0; i < size; i++)
            {
                var d = _Locals[index + i];
                r[i] = new BelriraTextureLocal(this, d.Width, d.Height, d.UV, d.OffsetX, d.OffsetY);
            }

            return r;
        }

        string IBelriraTexture.Name => Name;

        public IBelriraTexture GetTileTexture(int iconIndex, int iconSize)
        {
            return new BelriraTextureLocal(this, iconSize, iconSize, GetSpriteUVsFromIndexedIcon(iconIndex, iconSize));
        }

        /// <summary>
        /// Treats the texture as a grid of iconSize squares numbered row by row. On a 128x64
        /// texture with iconSize 16 there are 8 icons per row, so index 10 is column 2, row 1,
        /// giving (0.25, 0.25, 0.375, 0.5).
        /// </summary>
        public Vector4 GetSpriteUVsFromIndexedIcon(int iconIndex, int iconSize)
        {
            var sx = iconIndex % (Width / iconSize);
            var sy = iconIndex / (Width / iconSize);

            var fx = iconSize / (float)Width;
            var fy = iconSize / (float)Height;

            return new Vector4((sx + 0) * fx, (sy + 0) * fy, (sx + 1) * fx, (sy + 1) * fy);
        }
    }

    /// <summary>
    /// Static key-to-texture map with no locking. A Get hit refreshes that texture's
    /// GC_LastReferenced.
    /// </summary>
    internal static class BelriraTextureCache
    {
        public static bool Get(long key, out BelriraTexture texture)
        {
            if (_Textures.TryGetValue(key, out texture))
            {
                texture.GC_LastReferenced = CoreKernel.UtcNowTicks;
                return true;
            }
            texture = null;
            return false;
        }

        /// <summary>
        /// Replaces any entry under the key but does not stamp GC_LastReferenced. A texture that is
        /// only Set and never fetched through Get keeps its initial 0 unless it is set elsewhere,
        /// and is removed by the next GC_Collect.
        /// </summary>
        public static void Set(long key, BelriraTexture texture)
        {
            _Textures[key] = texture;
        }

        static readonly Dictionary<long, BelriraTexture> _Textures = new Dictionary<long, BelriraTexture>();

        /// <summary>
        /// Removes entries whose last Get was more than one minute before now. It only drops
        /// dictionary references and does not dispose textures, so holders keep working. Keys are
        /// collected first because removing while enumerating Values would throw. Removal uses each
        /// texture's Key, which equals its dictionary key for textures made by the loaders above.
        /// </summary>
        public static void GC_Collect()
        {
            long threshold = CoreKernel.UtcNowTicks - new TimeSpan(0, 1, 0).Ticks;

            var keys = new List<long>();
            foreach(BelriraTexture tex in _Textures.Values)
            {
                if(tex.GC_LastReferenced < threshold)
                {
                    keys.Add(tex.Key);
                }
            }
            foreach (long key in keys)
            {
                _Textures.Remove(key);
            }
        }
    }

    /// <summary>
    /// A view of one region of a BelriraTexture with its own size, UV and offsets. Every lookup and
    /// save is forwarded to the parent, so names, pixel coordinates and icon indices resolve
    /// against the whole parent texture, not the region.
    /// </summary>
    internal class BelriraTextureLocal : IBelriraTexture
    {
        public string Name { get { return _Texture.Name; } }
        public Vector4 LocalUV { get { return _LocalUV; } }
        public int LocalWidth { get { return _LocalWidth; } }
        public int LocalHeight { get { return _LocalHeight; } }
        public int LocalOffsetX { get { return _LocalOffsetX; } }
        public int LocalOffsetY { get { return _LocalOffsetY; } }
        public BelriraTexture Texture { get { return _Texture; } }
        readonly Vector4 _LocalUV;
        readonly int _LocalWidth, _LocalHeight, _LocalOffsetX, _LocalOffsetY;
        readonly BelriraTexture _Texture;

        internal BelriraTextureLocal(BelriraTexture texture, int w, int h, Vector4 uv, int offx = 0, int offy = 0)
        {
            _Texture = texture;
            _LocalWidth = w;
            _LocalHeight = h;
            _LocalOffsetX = offx;
            _LocalOffsetY = offy;
            _LocalUV = uv;
        }

        public IBelriraTexture GNLT(string name)
        {
            return _Texture.GNLT(name);
        }

        public IBelriraTexture[] GNLTA(string name, int size)
        {
            return _Texture.GNLTA(name, size);
        }

        public IBelriraTexture GetNamedLocalTexture(string name)
        {
            return _Texture.GetNamedLocalTexture(name);
        }

        public IBelriraTexture[] GetNamedLocalTextureArray(string name, int size)
        {
            return _Texture.GetNamedLocalTextureArray(name, size);
        }

        public IBelriraTexture GetTileTexture(int iconIndex, int iconSize)
        {
            return _Texture.GetTileTexture(iconIndex, iconSize);
        }

        public IBelriraTexture GetLocalTexture(int width, int height, Vector4 uv, bool insetTexel = false)
        {
            return _Texture.GetLocalTexture(width, height, uv, insetTexel);
        }

        public Vector4 GetSpriteUVsFromIndexedIcon(int iconIndex, int iconSize)
        {
            return _Texture.GetSpriteUVsFromIndexedIcon(iconIndex, iconSize);
        }

        /// <summary>
        /// Saves the whole parent texture, not just this region.
        /// </summary>
        public void SaveAsPng(string filename)
        {
            _Texture.SaveAsPng(filename);
        }
    }

    /// <summary>
    /// Carries pixels from a FromLoadFunctionRef callback as either 32-bit values or raw bytes,
    /// four per pixel. Data returns whichever one is set, or null for Null.
    /// </summary>
    internal struct BelriraTextureLoadFunctionRef
    {
        public readonly int Width, Height;
        readonly uint[] _DataColor;
        readonly byte[] _DataByte;

        public object Data { get { if (_DataColor != null) { return _DataColor; } if (_DataByte != null) { return _DataByte; } return null; } }

        public static readonly BelriraTextureLoadFunctionRef Null = new BelriraTextureLoadFunctionRef(0, 0, default(uint[]));

        public BelriraTextureLoadFunctionRef(int w, int h, uint[] data)
        {
            Width = w; Height = h;
            _DataByte = null;
            _DataColor = data;
        }

        public BelriraTextureLoadFunctionRef(int w, int h, byte[] data)
        {
            Width = w; Height = h;
            _DataColor = null;
            _DataByte = data;
        }
    }
}
