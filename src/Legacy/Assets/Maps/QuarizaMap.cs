using BELRIRA.Core.IO;
using BELRIRA.Core.IO.Compression;

namespace BELRIRA.Legacy.Assets.Maps
{
	public class QuarizaMap
	{
		public QuarizaMapTile GetTile(int x, int y)
		{
			if (x < 0 || x >= Width || y < 0 || y >= Height)
				return QuarizaMapTile.NullTile;

			return Tiles[y * Width + x];
		}

		#region Legacy I/O
		public byte Width;
		public byte Height;
		public byte Flags;
		public QuarizaMapTile[] Tiles;
		public byte[] CompressedGeometryForClient;

		internal QuarizaMap()
		{
			Width = 16;
			Height = 16;
			Tiles = new QuarizaMapTile[Width * Height];
			for (int i = 0; i < Tiles.Length; ++i)
				Tiles[i] = new QuarizaMapTile();
		}

		internal QuarizaMap(IReader reader, QuarizaMapTile.TileLoadHandler handler)
		{
			if (reader == null)
				throw new System.Exception($"{nameof(QuarizaMap)}.ctor: file reader is null.");

			// This is a more-or-less interpretation of QuarizaMap.Load(), which uses low-level
			// file reads to handle data. It will not support a "resave" scenario, because we do
			// not emit a file with the same level of complexity the original did, we do not
			// use the same offsets, etc.
			if (reader.ReadUShort() != 0xD839) throw new System.Exception($"{nameof(QuarizaMap)}.ctor: file magic did not match.");

			int version = reader.ReadUShort();
			if (version > 2)
				throw new System.Exception($"{nameof(QuarizaMap)}.ctor: unhandled file version {version}.");

			byte wallType0 = 0;
			byte wallType1 = 0;
			byte floorType = 0;
			switch (version)
			{
				case 1:
					Width = reader.ReadByte();
					Height = reader.ReadByte();
					Flags = 0;
					wallType0 = reader.ReadByte();
					wallType1 = reader.ReadByte();
					floorType = reader.ReadByte();
					while (reader.Position < 16) reader.ReadByte();
					break;
				case 2:
					reader.ReadByte(); // pad
					Flags = reader.ReadByte();
					Width = reader.ReadByte();
					Height = reader.ReadByte();
					break;
			}

			Tiles = new QuarizaMapTile[Width * Height];
			switch (version)
			{
				case 1:
					for (int i = 0; i < Width * Height; ++i)
						Tiles[i] = handler(reader, wallType0, wallType1, floorType);
					break;
				case 2:
					for (int i = 0; i < Width * Height; ++i)
						Tiles[i] = QuarizaMapTile.LoadLegacy(reader);
					break;
			}

			// Additionally, compress the client data to cache it.
			using (SharedBuffer buffer = new SharedBuffer($"{nameof(QuarizaMap)} Decompressed Data Buffer", Width * Height * 10))
			{
				for (int i = 0; i < Width * Height; ++i)
					Tiles[i].CopyClientDataTo(buffer.Buffer, i * 10);
				Deflate.Compress(buffer.Buffer, out CompressedGeometryForClient, false);
			}
		}
		internal void SerializeLegacy(IWriter writer)
		{
			// We don't need to emit: engine-set flags. Because we do not want to store them in these files at all!
			// Version 2 has the same load/save logic as version 1, so we will just emit v2. The original resaved as
			// version 1 - because identical code. The bytes we do not use (reading legacy files) would have been
			// copied from the legacy file in that case. But we do not need them, we are emitting a new file.
			writer.Write((ushort)0xD839);
			writer.Write((ushort)2);
			writer.Write((byte)0);// pad
			writer.Write(Flags);
			writer.Write(Width);
			writer.Write(Height);
			for (int i = 0; i < Tiles.Length; ++i)
				Tiles[i].SerializeLegacy(writer);
		}
		#endregion

		internal QuarizaMap(byte width, byte height, byte[] compressed)
		{
			Width = width;
			Height = height;
			Tiles = new QuarizaMapTile[Width * Height];
			// Assume Width and Height are valid and proceed.
			int uncompressedSize = Width * Height * 10;
			using (SharedBuffer buffer = new SharedBuffer("QuarizaMap Decompression Buffer", uncompressedSize))
			{
				Deflate.Decompress(compressed, uncompressedSize, buffer.Buffer);
				for (int i = 0; i < Width * Height; ++i)
				{
					Tiles[i] = new QuarizaMapTile();
					Tiles[i].CopyClientDataFrom(buffer.Buffer, i * 10);
				}
			}
		}

		public QuarizaMapTile GetNextTileByFacing(int x, int y, BELRIRA.Assets.Maps.EDirection4 direction)
		{
			switch (direction)
			{
				case BELRIRA.Assets.Maps.EDirection4.North:
					if (y == 0) return QuarizaMapTile.NullTile;
					else return Tiles[y * Width + x - Width];
				case BELRIRA.Assets.Maps.EDirection4.West:
					if (x == 0) return QuarizaMapTile.NullTile;
					else return Tiles[y * Width + x - 1];
				case BELRIRA.Assets.Maps.EDirection4.South:
					if (y == Height - 1) return QuarizaMapTile.NullTile;
					else return Tiles[y * Width + x + Width];
				case BELRIRA.Assets.Maps.EDirection4.East:
					if (x == Width - 1) return QuarizaMapTile.NullTile;
					else return Tiles[y * Width + x + 1];
				default: return QuarizaMapTile.NullTile;
			}
		}
	}
}
