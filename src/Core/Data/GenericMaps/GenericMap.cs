/*
 * Stores a rectangular grid of tiles in a flat row-major array, where cell (x, y) sits at y *
 * Width + x; with Width 10, cell (3, 2) is index 23. Resizing either dimension rebuilds the array:
 * each tile keeps its coordinates, added cells get new tiles, and cells past the new edge are
 * dropped. The Point and Vector3 overloads map onto the same lookup.
 */
namespace BELRIRA.Core.Data.GenericMaps
{
    internal abstract class AGenericMap<TTile> where TTile : AGenericTile, new()
    {
        protected TTile[] _Tiles;
        private byte _Width;
        private byte _Height;
        const int MapMinSize = 8;
        const int MapMaxSize = 128;

        internal AGenericMap()
        {

        }

        internal virtual void Update(double totalSeconds, double frameSeconds)
        {

        }

        internal TTile GetTileAt(int x, int y)
        {
            // Coordinates outside the grid return null rather than throwing.
            if (x < 0 || x >= Width || y < 0 || y >= Height) { return null; }
            int index = y * Width + x;
            if (_Tiles == null || index < 0 || index > _Tiles.Length) { return null; }
            return _Tiles[(y * Width) + x];
        }

        internal byte Width
        {
            get
            {
                return _Width;
            }
            set
            {
                // Before a tile array exists, the size is stored as given, without the 8 to 128
                // clamp.
                if (_Tiles == null) { _Width = value; return; }
                if (value == _Width) { return; }
                // Values below 8 or above 128 are clamped, e.g. 200 becomes 128.
                if (value < MapMinSize) { value = MapMinSize; }
                if (value > MapMaxSize) { value = MapMaxSize; }
                int idx = 0;
                TTile[] tiles = new TTile[Height * value];
                for (byte y = 0; y < Height; y++)
                {
                    for (byte x = 0; x < value; x++)
                    {
                        // GetTileAt still uses the old Width here, so columns beyond it come back
                        // null and receive a fresh tile.
                        TTile tile = GetTileAt(x, y);
                        if (tile == null) { tiles[idx++] = new TTile(); continue; }
                        tiles[idx++] = tile;
                    }
                }
                _Tiles = tiles;
                _Width = value;
            }
        }
        internal byte Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (_Tiles == null) { _Height = value; return; }
                if (value == _Height) { return; }
                if (value < MapMinSize) { value = MapMinSize; }
                if (value > MapMaxSize) { value = MapMaxSize; }

                int idx = 0;
                TTile[] tiles = new TTile[Width * value];
                for (byte y = 0; y < value; y++)
                {
                    for (byte x = 0; x < Width; x++)
                    {
                        TTile tile = GetTileAt(x, y);
                        if (tile == null) { tiles[idx++] = new TTile(); continue; }
                        tiles[idx++] = tile;
                    }
                }
                _Tiles = tiles;
                _Height = value;
            }
        }

        internal TTile GetTileAt(Microsoft.Xna.Framework.Point p)
        {
            return GetTileAt(p.X, p.Y);
        }
        internal TTile GetTileAt(Microsoft.Xna.Framework.Vector3 position)
        {
            // Math.Round rounds halves to even by default, so 2.5 maps to column 2 and 3.5 to
            // column 4; Z is ignored.
            int x = (int)System.Math.Round(position.X);
            int y = (int)System.Math.Round(position.Y);
            if (x < 0 || y < 0 || x >= Width || y >= Height) { return null; }
            return _Tiles[(y * Width) + x];
        }
    }

    internal class AGenericTile
    {
        public AGenericTile()
        {

        }
    }

}
