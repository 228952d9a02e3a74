/*
 * Represents one map cell and converts it between formats. LoadLegacy and SerializeLegacy read and
 * write the version-2 record, twelve fixed bytes followed by a counted list of typed event
 * entries. LoadYs and LoadTw decode the older 16-byte version-1 record and plug into QuarizaMap
 * through TileLoadHandler, using the map header's two wall types and floor type. Both 16-byte
 * decoders unpack four 2-bit wall codes, remap deco and floor codes through their own tables, and
 * turn floor codes into Flags bits 1 and 2. LoadTw also shifts nonzero walls and ordinary floors
 * by 5, and unknown deco, floor or event codes throw.
 */
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Maps;

namespace BELRIRA.Legacy.Assets.Maps
{
	public class QuarizaMapTile : AMapTile
	{
		/// <summary>
		/// Special floor ids that the floor decoders return instead of the header floor type; they
		/// are above 100, so LoadTw's "&lt; 100" shift leaves them unchanged.
		/// </summary>
		internal const int FloorPit = 101;
		internal const int FloorLava = 102;
		internal const int FloorWater = 103;

		public static QuarizaMapTile NullTile
		{
			// A new tile is built on every read, so each out-of-range result from QuarizaMap is a
			// separate object and changing it never touches another caller's tile or the map.
			get { return new QuarizaMapTile(); }
		}

		#region Legacy Save/Load
		/// <summary>
		/// QuarizaMap's version-1 constructor calls this once per tile, passing the same three
		/// header bytes each time.
		/// </summary>
		internal delegate QuarizaMapTile TileLoadHandler(IReader reader, byte wallType0, byte wallType1, byte floorType);

		internal QuarizaMapTile() : base()
		{
		}

		internal static QuarizaMapTile LoadLegacy(IReader reader)
		{
			QuarizaMapTile tile = new QuarizaMapTile();
			tile.Flags = reader.ReadByte();
			tile.Blocking = reader.ReadByte();
			tile.WallNorth = reader.ReadByte();
			tile.WallEast = reader.ReadByte();
			tile.WallSouth = reader.ReadByte();
			tile.WallWest = reader.ReadByte();
			tile.DecoNorth = reader.ReadByte();
			tile.DecoEast = reader.ReadByte();
			tile.DecoSouth = reader.ReadByte();
			tile.DecoWest = reader.ReadByte();
			tile.Floor = reader.ReadByte();
			tile.FloorDeco = reader.ReadByte();
			// The count is followed by that many (type, value) pairs, and each type fills one
			// event field; a repeated type overwrites the earlier value, so the last one wins.
			int scripts = reader.Read7BitInt();
			for (int i = 0; i < scripts; ++i)
			{
				int type = reader.Read7BitInt();
				switch (type)
				{
					case 0:
						tile.EventTile = reader.ReadByte();
						break;
					case 0x10:
						tile.EventNorthFace = reader.ReadByte();
						break;
					case 0x11:
						tile.EventEastFace = reader.ReadByte();
						break;
					case 0x12:
						tile.EventSouthFace = reader.ReadByte();
						break;
					case 0x13:
						tile.EventWestFace = reader.ReadByte();
						break;
					case 0x40:
						tile.EventEncounter = reader.ReadByte();
						break;
					default:
						// An unknown type throws and ends the whole map load, because the reader
						// position after an unknown entry cannot be known.
						throw new System.Exception($"{nameof(QuarizaMapTile)}.{nameof(LoadLegacy)}: invalid event type {type}");
				}
			}
			return tile;
		}

		internal void SerializeLegacy(IWriter writer)
		{
			writer.Write(Flags);
			writer.Write(Blocking);
			writer.Write(WallNorth);
			writer.Write(WallEast);
			writer.Write(WallSouth);
			writer.Write(WallWest);
			writer.Write(DecoNorth);
			writer.Write(DecoEast);
			writer.Write(DecoSouth);
			writer.Write(DecoWest);
			writer.Write(Floor);
			writer.Write(FloorDeco);
			// We do not get back engine-set flags, we shouldn't save them and assure we don't need to.

			// Now emit event information
			int count =
				(EventTile != 0 ? 1 : 0) +
				(EventNorthFace != 0 ? 1 : 0) +
				(EventEastFace != 0 ? 1 : 0) +
				(EventSouthFace != 0 ? 1 : 0) +
				(EventWestFace != 0 ? 1 : 0) +
				(EventEncounter != 0 ? 1 : 0);
			// The count matches the entries written below in the fixed order 0x00, 0x10 to 0x13,
			// 0x40. Events equal to 0 are left out, so LoadLegacy reads back only the nonzero
			// ones.
			writer.Write7BitInt(count);
			if (EventTile != 0)
			{
				writer.Write((byte)0x00);
				writer.Write(EventTile);
			}
			if (EventNorthFace != 0)
			{
				writer.Write((byte)0x10);
				writer.Write(EventNorthFace);
			}
			if (EventEastFace != 0)
			{
				writer.Write((byte)0x11);
				writer.Write(EventEastFace);
			}
			if (EventSouthFace != 0)
			{
				writer.Write((byte)0x12);
				writer.Write(EventSouthFace);
			}
			if (EventWestFace != 0)
			{
				writer.Write((byte)0x13);
				writer.Write(EventWestFace);
			}
			if (EventEncounter != 0)
			{
				writer.Write((byte)0x40);
				writer.Write(EventEncounter);
			}
		}
		#endregion

		internal static QuarizaMapTile LoadYs(IReader reader, byte wallType0, byte wallType1, byte floorType)
		{
			QuarizaMapTile r = new QuarizaMapTile();

			// 16 bytes per tile
			byte[] current = reader.ReadBytes(16);

			// Figure out deco and such at index [0]
			r.WallWest = GetWallYs(current[0x00] & 3, wallType0, wallType1);
			// Byte 0 packs west in bits 0-1, south in 2-3, east in 4-5 and north in 6-7. For
			// example 0x1B gives west 3, south 2, east 1, north 0, which becomes wallType0,
			// wallType1, wallType0 and no wall.
			r.WallSouth = GetWallYs((current[0x0] >> 2) & 3, wallType0, wallType1);
			r.WallEast = GetWallYs((current[0x0] >> 4) & 3, wallType0, wallType1);
			r.WallNorth = GetWallYs((current[0x0] >> 6) & 3, wallType0, wallType1);

			// deco at index [1, ... 4]
			r.DecoNorth = GetDecoYs(current[0x1]);
			r.DecoEast = GetDecoYs(current[0x2]);
			r.DecoSouth = GetDecoYs(current[0x3]);
			r.DecoWest = GetDecoYs(current[0x4]);

			// events at index [5, ... 10]
			r.EventNorthFace = current[0x5];
			r.EventEastFace = current[0x6];
			r.EventSouthFace = current[0x7];
			r.EventWestFace = current[0x8];
			r.EventTile = current[0x9];
			r.EventEncounter = current[0xA];

			// floor at index [11]
			byte deco;
			bool blocksNonForwardMovement, blocksForwardMovement;
			// Bytes 12 to 15 of the record are never used, but reading all 16 bytes keeps the
			// reader on the start of the next tile.
			r.Floor = GetFloorYs(current[0xB], floorType, out deco, out blocksNonForwardMovement, out blocksForwardMovement);
			r.FloorDeco = deco;
			// Bit 1 marks a floor that blocks non-forward movement and bit 2 one that blocks
			// forward movement; they are OR-ed in, so bits already set are kept.
			if (blocksNonForwardMovement)
				r.Flags |= 1;
			if (blocksForwardMovement)
				r.Flags |= 2;
			return r;
		}

		private static byte GetWallYs(int index, byte wallType0, byte wallType1)
		{
			// Code 0 means no wall, and codes 1 and 3 both give wallType0 while 2 gives wallType1.
			// The default branch is only reachable if a caller passes something other than a 2-bit
			// value.
			switch (index)
			{
				case 0:
					return 0;
				case 1:
					return wallType0;
				case 2:
					return wallType1;
				case 3:
				default:
					return wallType0;
			}
		}

		private static byte GetDecoYs(int value)
		{
			// Codes 0 to 3 are kept as they are, 4 folds onto 2, and anything else throws.
			if (value == 0) return 0;
			if (value == 1) return 1;
			if (value == 2) return 2;
			if (value == 3) return 3;
			if (value == 4) return 2;
			throw new System.Exception($"Unknown deco type {value}.");
		}

		private static byte GetFloorYs(byte value, byte floorType, out byte floorDeco, out bool floorBlocksNonForwardMovement, out bool floorBlocksForwardMovement)
		{
			floorDeco = 0;
			floorBlocksNonForwardMovement = false;
			floorBlocksForwardMovement = false;
			// 0 keeps the header floor. 1 to 3 return pit, lava or water and block non-forward
			// movement, 4 keeps the floor with deco 127, and 6 keeps it with deco 2 blocking both
			// ways. 5 and anything from 7 up throw.
			if (value == 0) return floorType;
			if (value == 1)
			{
				floorBlocksNonForwardMovement = true;
				return FloorPit;
			}
			if (value == 2)
			{
				floorBlocksNonForwardMovement = true;
				return FloorLava;
			}
			if (value == 3)
			{
				floorBlocksNonForwardMovement = true;
				return FloorWater;
			}
			if (value == 4)
			{
				floorDeco = 127;
				return floorType;
			}
			if (value == 6)
			{
				floorDeco = 2;
				floorBlocksNonForwardMovement = true;
				floorBlocksForwardMovement = true;
				return floorType;
			}
			throw new System.Exception($"Unknown floor type {value}.");
		}

		internal static QuarizaMapTile LoadTw(IReader reader, byte wallType0, byte wallType1, byte floorType)
		{
			QuarizaMapTile r = new QuarizaMapTile();

			// 16 bytes per tile
			byte[] current = reader.ReadBytes(16);

			// Figure out deco and such at index [0]
			r.WallWest = GetWallTw(current[0x00] & 3, wallType0, wallType1);
			r.WallSouth = GetWallTw((current[0x0] >> 2) & 3, wallType0, wallType1);
			r.WallEast = GetWallTw((current[0x0] >> 4) & 3, wallType0, wallType1);
			r.WallNorth = GetWallTw((current[0x0] >> 6) & 3, wallType0, wallType1);
			// The shift applies only to real walls, so 0 stays "no wall"; with wallType1 = 4, code
			// 2 ends as 9.
			if (r.WallWest != 0) r.WallWest += 5;
			if (r.WallSouth != 0) r.WallSouth += 5;
			if (r.WallEast != 0) r.WallEast += 5;
			if (r.WallNorth != 0) r.WallNorth += 5;

			// deco at index [1, ... 4]
			r.DecoNorth = GetDecoTw(current[0x1]);
			r.DecoEast = GetDecoTw(current[0x2]);
			r.DecoSouth = GetDecoTw(current[0x3]);
			r.DecoWest = GetDecoTw(current[0x4]);

			// events at index [5, ... 10]
			r.EventNorthFace = current[0x5];
			r.EventEastFace = current[0x6];
			r.EventSouthFace = current[0x7];
			r.EventWestFace = current[0x8];
			r.EventTile = current[0x9];
			r.EventEncounter = current[0xA];

			// floor at index [11]
			byte deco;
			bool blocksNonForwardMovement, blocksForwardMovement;
			r.Floor = GetFloorTw(current[0xB], floorType, out deco, out blocksNonForwardMovement, out blocksForwardMovement);
			// Only header floors are shifted, for example floorType 3 becomes 8, while pit, lava
			// and water (101 to 103) pass through.
			if (r.Floor < 100) r.Floor += 5;
			r.FloorDeco = deco;
			if (blocksNonForwardMovement)
				r.Flags |= 1;
			if (blocksForwardMovement)
				r.Flags |= 2;

			return r;
		}

		private static byte GetWallTw(int index, byte wallType0, byte wallType1)
		{
			switch (index)
			{
				case 0:
					return 0;
				case 1:
					return wallType0;
				case 2:
					return wallType1;
				case 3:
				default:
					return wallType0;
			}
		}

		private static byte GetDecoTw(int value)
		{
			// The table maps 2 to 4, 3 to 5, 4 and 5 to 2, 6 to 6 and 7 to 3; codes 0 and 1 are
			// kept, and 8 or more throw.
			if (value == 0) return 0;
			if (value == 1) return 1;
			if (value == 2) return 4;
			if (value == 3) return 5;
			if (value == 4) return 2;
			if (value == 5) return 2;
			if (value == 6) return 6;
			if (value == 7) return 3;
			throw new System.Exception($"Unknown deco type {value}.");
		}

		/// <summary>
		/// Extends the GetFloorYs table with 5 (deco 3, blocks forward only), 8 (deco 4, blocks
		/// both) and 10 and 12 (decos 5 and 6, block non-forward only). Codes 7, 9, 11 and above 12
		/// throw.
		/// </summary>
		internal static byte GetFloorTw(byte value, byte floorType, out byte floorDeco, out bool floorBlocksNonForwardMovement, out bool floorBlocksForwardMovement)
		{
			floorDeco = 0;
			floorBlocksNonForwardMovement = false;
			floorBlocksForwardMovement = false;
			if (value == 0) return floorType;
			if (value == 1)
			{
				floorBlocksNonForwardMovement = true;
				return FloorPit;
			}
			if (value == 2)
			{
				floorBlocksNonForwardMovement = true;
				return FloorLava;
			}
			if (value == 3)
			{
				floorBlocksNonForwardMovement = true;
				return FloorWater;
			}
			if (value == 4)
			{
				floorDeco = 127;
				return floorType;
			}
			if (value == 5)
			{
				floorDeco = 3;
				floorBlocksForwardMovement = true;
				return floorType;
			}
			if (value == 6)
			{
				floorDeco = 2;
				floorBlocksNonForwardMovement = true;
				floorBlocksForwardMovement = true;
				return floorType;
			}
			if (value == 8)
			{
				floorDeco = 4;
				floorBlocksNonForwardMovement = true;
				floorBlocksForwardMovement = true;
				return floorType;
			}
			if (value == 10)
			{
				floorDeco = 5;
				floorBlocksNonForwardMovement = true;
				floorBlocksForwardMovement = false;
				return floorType;
			}
			if (value == 12)
			{
				floorDeco = 6;
				floorBlocksNonForwardMovement = true;
				floorBlocksForwardMovement = false;
				return floorType;
			}
			throw new System.Exception($"Unknown floor type {value}.");
		}
	}
}
