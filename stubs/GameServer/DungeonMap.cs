/*
 * A dungeon map of the stand-in game server, not a real one, made when it starts for each of the
 * street's two entrances: 16 by 16 tiles, each with the ten bytes of geometry the client's QuarizaMap
 * reads from the map packet (walls north, east, south, west, their decorations in that order, the
 * floor and its decoration), and, kept on the server, which of its sides stop a move (north 1, east 2,
 * south 4, west 8, as AMapTile.IsMovementBlockedByDefault reads them) and what stepping on it does.
 * Walls run round the edge and across the middle, where a door and a secret passage (a wall that
 * lets one through) lead north; in the south half lie the start, the exit beside it, a loot tile and
 * an encounter tile. The lower entrance's map is the upper's mirrored east to west.
 */
using System.IO;
using System.IO.Compression;

namespace BELRIRA.Stubs
{
	internal enum TileEvent : byte
	{
		None,
		Exit,
		Loot,
		Encounter,
		/// <summary>
		/// Beside the secret passage: stepping here shows it.
		/// </summary>
		Secret
	}

	internal sealed class DungeonMap
	{
		internal const int Size = 16;
		internal const byte North = 0, East = 1, South = 2, West = 3;
		private const byte Wall = 1, Door = 1, Floor = 1, Stairs = 2;

		/// <summary>
		/// The upper entrance's map (index 0) and the lower's (index 1).
		/// </summary>
		internal static readonly DungeonMap[] Maps = { new DungeonMap(0, false), new DungeonMap(1, true) };

		internal readonly int Index;
		internal readonly byte StartX, StartY = 14;
		internal readonly (byte X, byte Y) Loot, Exit;
		internal readonly (byte X, byte Y)[] Secrets;
		internal readonly byte[] Geometry = new byte[Size * Size * 10];
		internal readonly byte[] Deflated;
		private readonly byte[] _Blocking = new byte[Size * Size];
		private readonly TileEvent[] _Events = new TileEvent[Size * Size];
		private readonly bool _Mirrored;

		private DungeonMap(int index, bool mirrored)
		{
			Index = index;
			_Mirrored = mirrored;
			for (int i = 0; i < Size * Size; i++)
			{
				Geometry[i * 10 + 8] = Floor;
			}
			for (int i = 0; i < Size; i++)
			{
				Side(i, 0, North, true, 0);
				Side(i, Size - 1, South, true, 0);
				Side(0, i, West, true, 0);
				Side(Size - 1, i, East, true, 0);
				Side(i, 7, South, i != 8 && i != 3, i == 8 ? Door : (byte)0);
			}
			StartX = X(2);
			Exit = (X(1), 14);
			Loot = (X(5), 11);
			Secrets = new[] { (X(3), (byte)7), (X(3), (byte)8) };
			Geometry[(Exit.Y * Size + Exit.X) * 10 + 9] = Stairs;
			_Events[Exit.Y * Size + Exit.X] = TileEvent.Exit;
			_Events[Loot.Y * Size + Loot.X] = TileEvent.Loot;
			_Events[12 * Size + X(12)] = TileEvent.Encounter;
			foreach ((byte x, byte y) in Secrets)
			{
				_Events[y * Size + x] = TileEvent.Secret;
			}

			using MemoryStream deflated = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
			{
				deflate.Write(Geometry);
			}
			Deflated = deflated.ToArray();
		}

		private byte X(int x) => (byte)(_Mirrored ? Size - 1 - x : x);

		/// <summary>
		/// A wall on a side of a tile (given as on the upper map), drawn on both tiles it parts, with a
		/// decoration, stopping a move across it or not.
		/// </summary>
		private void Side(int x, int y, byte side, bool blocks, byte decoration)
		{
			x = X(x);
			if (_Mirrored && side % 2 == 1)
			{
				side = (byte)(4 - side);
			}
			for (int n = 0; n < 2; n++)
			{
				if (x >= 0 && x < Size && y >= 0 && y < Size)
				{
					Geometry[(y * Size + x) * 10 + side] = Wall;
					Geometry[(y * Size + x) * 10 + 4 + side] = decoration;
					if (blocks)
					{
						_Blocking[y * Size + x] |= (byte)(1 << side);
					}
				}
				(x, y) = Next(x, y, side);
				side = (byte)((side + 2) % 4);
			}
		}

		internal static (int X, int Y) Next(int x, int y, byte direction) => direction switch
		{
			North => (x, y - 1),
			East => (x + 1, y),
			South => (x, y + 1),
			_ => (x - 1, y)
		};

		/// <summary>
		/// True when a move from the tile in the direction stays on the map and crosses no wall that stops it.
		/// </summary>
		internal bool CanMove(int x, int y, byte direction)
		{
			(int nx, int ny) = Next(x, y, direction);
			return direction < 4 && (_Blocking[y * Size + x] & (1 << direction)) == 0 && nx >= 0 && nx < Size && ny >= 0 && ny < Size;
		}

		internal TileEvent EventAt(int x, int y) => _Events[y * Size + x];
	}
}
