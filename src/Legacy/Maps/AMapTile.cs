/*
 * Describes one dungeon map cell: floor and floor decoration, a wall and a decoration for each
 * side, per-direction movement bits, tile flags and event ids. Movement checks read Blocking and
 * Flags. GetWallByFacing turns a viewer-relative direction into one of the stored sides. The two
 * Copy methods move only the ten visible bytes to and from a flat buffer.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Assets.Maps;

namespace BELRIRA.Legacy.Maps
{
	public class AMapTile
	{
		protected const byte FlagFloorBlocksNonForwardMovement = 0x01;
		protected const byte FlagFloorBlocksForwardMovement = 0x02;
		protected const byte FlagImpassible = 0x04;

		public byte Floor;
		public byte FloorDeco;
		// allowed movement
		public byte Blocking;
		/// <summary>
		/// A bit mask read through the three Flag constants. It is separate from Blocking, which
		/// holds one bit per compass direction.
		/// </summary>
		public byte Flags;
		// visible structure
		public byte WallNorth;
		public byte WallEast;
		public byte WallSouth;
		public byte WallWest;
		// visible decoration
		public byte DecoNorth;
		public byte DecoEast;
		public byte DecoSouth;
		public byte DecoWest;
        //To make things crudely stateful
        public byte EventNorthFace;
        public byte EventEastFace;
        public byte EventSouthFace;
        public byte EventWestFace;

        public byte EventTile;
        public byte EventEncounter;

        public bool FloorBlocksNonForwardMovement { get { return (Flags & FlagFloorBlocksNonForwardMovement) != 0; } }
        public bool FloorBlocksForwardMovement { get { return (Flags & FlagFloorBlocksForwardMovement) != 0; } }
		public bool IsImpassible { get { return (Flags & FlagImpassible) != 0; } }

		/// <summary>
		/// Blocking bits are North 0x01, East 0x02, South 0x04 and West 0x08. Any other direction
		/// value is treated as blocked.
		/// </summary>
		public bool IsMovementBlockedByDefault(EDirection4 direction)
		{
			switch (direction)
			{
				case EDirection4.North: return (Blocking & 0x01) != 0;
				case EDirection4.East: return (Blocking & 0x02) != 0;
				case EDirection4.South: return (Blocking & 0x04) != 0;
				case EDirection4.West: return (Blocking & 0x08) != 0;
				default: return true;
			}
		}

		/// <summary>
		/// Looks up the side that lies in the viewer-relative direction when facing povFacing,
		/// stepping clockwise N, E, S, W. Facing East, "North" (ahead) gives the east side and
		/// "West" (left) gives the north side. Facing South, "East" gives the west side. An
		/// unmatched facing or direction leaves both outputs 0.
		/// </summary>
		public void GetWallByFacing(EDirection4 povFacing, EDirection4 direction, out byte item, out byte wall)
		{
			wall = 0;
			item = 0;

			switch (povFacing)
			{
				case EDirection4.North:
					switch (direction)
					{
						case EDirection4.North:
							item = DecoNorth;
							wall = WallNorth;
							break;
						case EDirection4.East:
							item = DecoEast;
							wall = WallEast;
							break;
						case EDirection4.South:
							item = DecoSouth;
							wall = WallSouth;
							break;
						case EDirection4.West:
							item = DecoWest;
							wall = WallWest;
							break;
					}
					break;
				case EDirection4.East:
					switch (direction)
					{
						case EDirection4.North:
							item = DecoEast;
							wall = WallEast;
							break;
						case EDirection4.East:
							item = DecoSouth;
							wall = WallSouth;
							break;
						case EDirection4.South:
							item = DecoWest;
							wall = WallWest;
							break;
						case EDirection4.West:
							item = DecoNorth;
							wall = WallNorth;
							break;
					}
					break;
				case EDirection4.South:
					switch (direction)
					{
						case EDirection4.North:
							item = DecoSouth;
							wall = WallSouth;
							break;
						case EDirection4.East:
							item = DecoWest;
							wall = WallWest;
							break;
						case EDirection4.South:
							item = DecoNorth;
							wall = WallNorth;
							break;
						case EDirection4.West:
							item = DecoEast;
							wall = WallEast;
							break;
					}
					break;
				case EDirection4.West:
					switch (direction)
					{
						case EDirection4.North:
							item = DecoWest;
							wall = WallWest;
							break;
						case EDirection4.East:
							item = DecoNorth;
							wall = WallNorth;
							break;
						case EDirection4.South:
							item = DecoEast;
							wall = WallEast;
							break;
						case EDirection4.West:
							item = DecoSouth;
							wall = WallSouth;
							break;
					}
					break;
			}
		}

        /// <summary>
        /// Defaults to true. Because it is virtual, derived tile types can return a different
        /// answer.
        /// </summary>
        public virtual bool IsFaceEventAlsoMoveEvent { get { return true; } }

        /// <summary>
        /// Writes ten bytes starting at index: walls N, E, S, W, then decorations N, E, S, W, then
        /// floor and floor decoration. Blocking, Flags and event ids are not included. The buffer
        /// must hold index + 9.
        /// </summary>
        public void CopyClientDataTo(byte[] buffer, int index)
        {
            buffer[index] = WallNorth;
            buffer[index + 1] = WallEast;
            buffer[index + 2] = WallSouth;
            buffer[index + 3] = WallWest;
            buffer[index + 4] = DecoNorth;
            buffer[index + 5] = DecoEast;
            buffer[index + 6] = DecoSouth;
            buffer[index + 7] = DecoWest;
            buffer[index + 8] = Floor;
            buffer[index + 9] = FloorDeco;
        }

        /// <summary>
        /// Reads the same ten-byte layout that CopyClientDataTo writes, and leaves blocking, flags
        /// and event fields unchanged.
        /// </summary>
        public void CopyClientDataFrom(byte[] buffer, int index)
        {
            WallNorth = buffer[index];
            WallEast = buffer[index + 1];
            WallSouth = buffer[index + 2];
            WallWest = buffer[index + 3];
            DecoNorth = buffer[index + 4];
            DecoEast = buffer[index + 5];
            DecoSouth = buffer[index + 6];
            DecoWest = buffer[index + 7];
            Floor = buffer[index + 8];
            FloorDeco = buffer[index + 9];
        }
	}
}
