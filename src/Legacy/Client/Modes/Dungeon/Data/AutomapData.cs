/*
 * Keeps one player's automap for a single 16 by 16 dungeon map as flat byte arrays of floors, wall
 * edges and secret overlays. Update looks at the 3x3 window around and ahead of the player, turns
 * map floors and walls into automap codes in a reused scratch grid, clips cells hidden behind
 * nearer walls and writes what is left into the arrays. A static handler, hooked up by Initialize,
 * reads up to 64 saved maps from a per-player file and sends them in one packet. ReceiveSecrets
 * and ClearSecrets manage the overlay layer apart from the seen map.
 */
using System.Linq;

namespace BELRIRA.Legacy.Client.Modes.Dungeon.Data {
	public class AutomapData {
		#region Data Usage Constant Parameters
		/// <summary>
		/// CLIP (254) marks a working tile or side as hidden or off the map, so it is never written
		/// back; NULL (255) is the cleared value of the stored arrays and also what Update records
		/// for a side with no wall.
		/// </summary>
		internal const int CLIP  = 254;
		internal const int NULL  = 255;

		internal const int AM_FLOOR_NORMAL = 0;
		internal const int PIT             = 1;
		internal const int LAVA            = 2;
		internal const int WATER           = 3;
		internal const int FOUNTAIN        = 4;
		internal const int COLUMN          = 6;

		/// <summary>
		/// Floor codes Update stores: map floors 101, 102 and 103 become PIT, LAVA and WATER, and
		/// floor decorations 2 and 127 become COLUMN and FOUNTAIN.
		/// </summary>
		internal const int AM_FLOOR_SPECIAL    = 11;
		internal const int AM_FLOOR_PIT        = 12;
		internal const int AM_FLOOR_LAVA       = 13;
		internal const int AM_FLOOR_WATER      = 14;
		internal const int AM_FLOOR_FOUNTAIN   = 15;
		internal const int AM_FLOOR_COLUMN     = 16;

		/// <summary>
		/// Wall codes Update stores: a wall with decoration 1 or 4 becomes DOOR, decoration 2 GATE,
		/// any other NORMAL.
		/// </summary>
		internal const int AM_WALL_NORMAL  = 0;
		internal const int AM_WALL_DOOR    = 1;
		internal const int AM_WALL_GATE    = 2;
		#endregion

		#region Automap Draw Constant Parameters
		/// <summary>
		/// Indices into AutomapTile.walls and into each newFacingArray row.
		/// </summary>
		internal const int LEFT  = 0;
		internal const int RIGHT = 1;
		internal const int AHEAD = 2;

		/// <summary>
		/// Facing numbering used by MyFacing, by the rows of both lookup tables and by the values
		/// inside newFacingArray.
		/// </summary>
		internal const int WEST  = 0;
		internal const int SOUTH = 1;
		internal const int EAST  = 2;
		internal const int NORTH = 3;
		#endregion

		#region Fields
		internal readonly int MapIndex;

		/// <summary>
		/// Set by Update from the last viewed position; MyFacing is the 0..3 facing used to index
		/// the lookup tables.
		/// </summary>
		internal int MyX;
		internal int MyY;
		internal int MyFacing;

		/// <summary>
		/// Floors and north and west walls hold one byte per cell at y*16+x; east walls exist only
		/// for column 15, indexed by y, and south walls only for row 15, indexed by x, since every
		/// other east or south edge is the west or north wall of the neighbouring cell.
		/// </summary>
		internal byte[] DataFloors;
		internal byte[] DataWallsNorth;
		internal byte[] DataWallsWest;
		internal byte[] DataWallsEast;
		internal byte[] DataWallsSouth;
		/// <summary>
		/// Per-cell secret marks, 0 for none, otherwise the secretType given to ReceiveSecrets;
		/// they are never loaded from the file or sent with the map.
		/// </summary>
		internal byte[] DataOverlays;

		internal const byte SecretTypeReadTracks    = (byte)1;
		internal const byte SecretTypeHiddenSecrets = (byte)2;
		#endregion

		#region Static Members
		public static void Initialize() {
			EventSink.DungeonAutomapDataRequest += EventSink_DungeonAutomapDataRequest;
		}

		private static void EventSink_DungeonAutomapDataRequest( int index ) {
			// Only index -1 is handled: it uploads every saved map of the current player, and
			// nothing is sent without a valid player serial or when the file yields no maps.
			if ( index == -1 ) {
				Serial playerSerial = CoreBusServices.Get<ClientState>( false )?.PlayerSerial ?? Serial.MinusOne;
				if ( !playerSerial.IsValid )
					return;

				var list = LoadAllDataFromFile( playerSerial );
				if ( list.Count == 0 )
					return;

				var cmsg = new BELRIRA.Packets.Dungeon.CmsgDungeonAutomapData();
				// Each map sends its five arrays in the order of the constructor's 800-byte
				// layout; overlays are left out.
				foreach ( var automap in list )
					cmsg.AddData( automap.MapIndex, new[] { automap.DataFloors, automap.DataWallsNorth, automap.DataWallsWest, automap.DataWallsEast, automap.DataWallsSouth, } );
				CoreBusServices.Get<ClientPacketHandlers>()
					.Send( cmsg.End() );
			}
		}

		private static System.Collections.Generic.List<AutomapData> LoadAllDataFromFile( Serial playerSerial ) {
			string path = System.IO.Path.Combine( Platform.PathLocalAutomaps, $"{playerSerial}.dat" );
			var list = new System.Collections.Generic.List<AutomapData>();
			try {
				if ( System.IO.File.Exists( path ) ) {	// 64(Size) * 800(Uncompressed BinaryData) + 64(bool values) = 51264 size.
					var reader = new BELRIRA.Core.IO.BinaryFileReader( path );
					for ( int i = 0; i < 64; ++i ) {
						// Record i is one flag byte plus 800 data bytes, so it spans i*801 to
						// (i+1)*801; for i = 2 it starts at 1602 and needs a stream of at least
						// 2403 bytes.
						int end = ((i + 1) * 800) + (i + 1);
						// A short file ends the read early and returns the maps loaded so far
						// without deleting the file.
						if ( reader.Stream.Length < end ) {
							reader.Dispose();
							return list;
						}
						int start = i * 800 + i;
						reader.Position = start;
						AutomapData a = new AutomapData( i );
						a.Load( reader );
						list.Add( a );
					}
					reader.Dispose();
					try {
						// The file is deleted only after all 64 records were read, so a complete
						// save is not read again; a failed delete is only logged.
						System.IO.File.Delete( path );
					} catch ( System.Exception e ) {
						BELRIRA.Core.Utilities.Tracer.Warn( $"Could not delete {path}: {e.Message}" );
					}
				}
			} catch ( System.Exception e ) {
				// A read error is logged and the maps read before it are still returned.
				BELRIRA.Core.Utilities.Tracer.Warn( $"Could not load {path}: {e.Message}" );
			}
			return list;
		}
		#endregion

		/// <summary>
		/// True after any Update call, false after ClearMyPosition.
		/// </summary>
		internal bool DrawPlayers { get; private set; }

		#region Automap DrawAutoMap variables
		/// <summary>
		/// One row per facing, holding nine (dx, dy) offsets of the 3x3 window in reading order:
		/// indices 0-2 are two cells ahead, 3-5 one cell ahead, 6-8 the player's row, left to
		/// right, so index 7 is the player's own cell; facing NORTH (3) puts index 1 at (0, -2).
		/// </summary>
		private readonly AutomapOffset[][] Automap_Tile_Offsets = new[] {
			new[] { new AutomapOffset( -2, 1 ), new AutomapOffset( -2,  0 ), new AutomapOffset( -2, -1 ), new AutomapOffset( -1,  1 ), new AutomapOffset( -1,  0 ), new AutomapOffset( -1, -1 ), new AutomapOffset( 0,  1 ), new AutomapOffset( 0,  0 ), new AutomapOffset( 0, -1 ) },
			new[] { new AutomapOffset( 1, 2 ), new AutomapOffset(  0,  2 ), new AutomapOffset( -1,  2 ), new AutomapOffset( 1,  1 ), new AutomapOffset( 0,  1 ), new AutomapOffset( -1,  1 ), new AutomapOffset( 1,  0 ), new AutomapOffset( 0,  0 ), new AutomapOffset( -1,  0 ) },
			new[] { new AutomapOffset( 2,-1 ), new AutomapOffset(  2,  0 ), new AutomapOffset(  2,  1 ), new AutomapOffset( 1, -1 ), new AutomapOffset( 1,  0 ), new AutomapOffset(  1,  1 ), new AutomapOffset( 0, -1 ), new AutomapOffset( 0,  0 ), new AutomapOffset(  0,  1 ) },
			new[] { new AutomapOffset( -1, -2 ), new AutomapOffset( 0, -2 ), new AutomapOffset(  1, -2 ), new AutomapOffset( -1, -1 ), new AutomapOffset( 0, -1 ), new AutomapOffset(  1, -1 ), new AutomapOffset( -1, 0 ), new AutomapOffset( 0, 0 ), new AutomapOffset(  1,  0 ) },
		};

		internal class AutomapOffset {
			internal short xOff;
			internal short yOff;

			internal AutomapOffset( short x, short y ) {
				xOff = x;
				yOff = y;
			}
		}

		/// <summary>
		/// For each facing, the world side that is left, right and ahead; facing NORTH (3) gives
		/// {0, 2, 3}, i.e. west, east, north.
		/// </summary>
		private static readonly int[][] newFacingArray = new[] {
			new[] { 1, 3, 0, },
			new[] { 2, 0, 1, },
			new[] { 3, 1, 2, },
			new[] { 0, 2, 3, },
		};

		/// <summary>
		/// walls[0..2] are the tile's left, right and ahead sides as seen by the player, holding a
		/// wall code, CLIP or NULL.
		/// </summary>
		internal class AutomapTile {
			internal byte floor;
			internal byte[] walls = new byte[3];

			public AutomapTile() {
			}
		}

		/// <summary>
		/// Scratch grid for one Update call; every entry's floor and three walls are overwritten
		/// before use.
		/// </summary>
		private readonly AutomapTile[] _WorkingTiles = new[] {
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile(),
			new AutomapTile()
		};

		#endregion

		/// <summary>
		/// 800 bytes are the five arrays back to back (256 + 256 + 256 + 16 + 16); with any other
		/// length or null data the map stays cleared.
		/// </summary>
		internal AutomapData( int mapIndex, byte[] data = null, int uncompressedLength = -1 ) {
			MapIndex = mapIndex;
			Clear();
			if ( data != null && uncompressedLength == 800 ) {
				DataFloors = data.Skip( 0 ).Take( 256 ).ToArray();
				DataWallsNorth = data.Skip( 256 ).Take( 256 ).ToArray();
				DataWallsWest = data.Skip( 512 ).Take( 256 ).ToArray();
				DataWallsEast = data.Skip( 768 ).Take( 16 ).ToArray();
				DataWallsSouth = data.Skip( 784 ).Take( 16 ).ToArray();
			}
		}

		/// <summary>
		/// Views every cell facing North and then South, so walls still clip cells within each
		/// view; afterwards MyX, MyY, MyFacing and DrawPlayers reflect the last call.
		/// </summary>
		internal void UpdateEntireMap( BELRIRA.Legacy.Assets.Maps.QuarizaMap map ) {
			for ( int i = 0; i < map.Width * map.Height; ++i ) {
				Update( map, new BELRIRA.Assets.Maps.MapPoint( i % map.Width, i / map.Width, 0, BELRIRA.Assets.Maps.EDirection4.North ) );
				Update( map, new BELRIRA.Assets.Maps.MapPoint( i % map.Width, i / map.Width, 0, BELRIRA.Assets.Maps.EDirection4.South ) );
			}
		}

		/// <summary>
		/// Every stored wall and floor byte starts as NULL (255); overlays start at 0.
		/// </summary>
		private void Clear() {
			DataFloors = new byte[256];
			for ( int i = 0; i < DataFloors.Length; ++i )
				DataFloors[i] = NULL;
			DataWallsNorth = new byte[256];
			for ( int i = 0; i < DataWallsNorth.Length; ++i )
				DataWallsNorth[i] = NULL;
			DataWallsWest = new byte[256];
			for ( int i = 0; i < DataWallsWest.Length; ++i )
				DataWallsWest[i] = NULL;
			DataWallsEast = new byte[16];
			for ( int i = 0; i < DataWallsEast.Length; ++i )
				DataWallsEast[i] = NULL;
			DataWallsSouth = new byte[16];
			for ( int i = 0; i < DataWallsSouth.Length; ++i )
				DataWallsSouth[i] = NULL;
			DataOverlays = new byte[256];
		}

		/// <summary>
		/// Reads one record: a flag, then the five arrays in the constructor's order when it is
		/// set, otherwise a cleared map; overlays always start empty.
		/// </summary>
		private void Load( BELRIRA.Core.IO.BinaryFileReader reader ) {
			bool hasData = reader.ReadBool();
			if ( hasData ) {
				DataFloors = reader.ReadBytes( 256 );
				DataWallsNorth = reader.ReadBytes( 256 );
				DataWallsWest = reader.ReadBytes( 256 );
				DataWallsEast = reader.ReadBytes( 16 );
				DataWallsSouth = reader.ReadBytes( 16 );
				DataOverlays = new byte[256];
			}
			else
				Clear();
		}

		internal void ClearMyPosition() {
			DrawPlayers = false;
		}

		internal void Update( BELRIRA.Legacy.Assets.Maps.QuarizaMap map, BELRIRA.Assets.Maps.MapPoint my ) {
			// Local Stack Variables
			int Xpos;
			int Ypos;
			int n;
			int Pos;
			int a;
			int newFacing;
			int Idx;

			// Update Our Internal Variables
			DrawPlayers = true;
			MyFacing = BELRIRA.Legacy.Maps.Yserbius.QuarizaMoveHelper.GetMapScriptFacingFromDirection( my.Facing );
			MyX = my.X;
			MyY = my.Y;

			// Update the internal tiles
			for ( n = 0; n < 9; n++ ) {	// Update Each Of 9 Tile Location Components
				Xpos = MyX + Automap_Tile_Offsets[MyFacing][n].xOff;	// characters x position
				Ypos = MyY + Automap_Tile_Offsets[MyFacing][n].yOff;	// characters y position
				Pos = (Ypos * 16) + Xpos;	//compute the start of the 4 walls
				_WorkingTiles[n].floor = 255;
				// Cells off the 16 by 16 grid are fully clipped below, so they are never written.
				if ( Xpos >= 0 && Xpos < 16 && Ypos >= 0 && Ypos < 16 ) {
					var cmt = map.Tiles[Pos];
					switch ( cmt.Floor ) {
						case 101:
							_WorkingTiles[n].floor = AM_FLOOR_PIT;
							break;
						case 102:
							_WorkingTiles[n].floor = AM_FLOOR_LAVA;
							break;
						case 103:
							_WorkingTiles[n].floor = AM_FLOOR_WATER;
							break;
						default:
							_WorkingTiles[n].floor = 0;
							switch ( cmt.FloorDeco ) {
								case 2:
									_WorkingTiles[n].floor = AM_FLOOR_COLUMN;
									break;
								case 127:
									_WorkingTiles[n].floor = AM_FLOOR_FOUNTAIN;
									break;
							}
							break;
					}
					// A non-zero wall value is a wall; its decoration picks DOOR, GATE or NORMAL,
					// and a zero value becomes NULL (255).
					for ( a = 0; a <= 2; ++a ) {	// change the tile wall for our characters view {0 | 1 | 2 / Left | Right | Ahead }
						newFacing = newFacingArray[MyFacing][a];
						byte wall = 0;
						byte type = 0;
						byte deco = 0;
						switch ( newFacing ) {
							case 3:
								wall = cmt.WallNorth;
								type = 0;
								deco = cmt.DecoNorth;
								break;
							case 2:
								wall = cmt.WallEast;
								type = 0;
								deco = cmt.DecoEast;
								break;
							case 1:
								wall = cmt.WallSouth;
								type = 0;
								deco = cmt.DecoSouth;
								break;
							case 0:
								wall = cmt.WallWest;
								type = 0;
								deco = cmt.DecoWest;
								break;
						}
						if ( wall != 0 && type == 0 ) {
							switch ( deco ) {
								case 1:      // Door || Gate || Port Portcullis
								case 4:      // Port Portcullis (Down)
									_WorkingTiles[n].walls[a] = 1;
									break;
								case 2:      // Woven wicker
									_WorkingTiles[n].walls[a] = 2;
									break;
								default:     // Solid Wall
									_WorkingTiles[n].walls[a] = 0;
									break;
							}
						}
						else {              // No Wall
							_WorkingTiles[n].walls[a] = 255;
						}
					}
				}
				else {
					_WorkingTiles[n].floor = 254;
					_WorkingTiles[n].walls[0] = 254;
					_WorkingTiles[n].walls[2] = 254;
					_WorkingTiles[n].walls[1] = 254;
				}
			}
			// Side columns drop the edge they share with the centre column, so each of those edges
			// comes only from the centre tile's own left or right wall.
			_WorkingTiles[0].walls[1] = 254;
			_WorkingTiles[2].walls[0] = 254;
			_WorkingTiles[3].walls[1] = 254;
			_WorkingTiles[5].walls[0] = 254;
			_WorkingTiles[6].walls[1] = 254;
			_WorkingTiles[8].walls[0] = 254;
			// now do the tile overides for walls blocking other walls
			if ( _WorkingTiles[3].walls[2] < 254 || (_WorkingTiles[4].walls[0] < 254 && (_WorkingTiles[6].walls[2] < 254 || _WorkingTiles[7].walls[0] < 254 || _WorkingTiles[1].walls[0] < 254)) || _WorkingTiles[7].walls[2] < 254 ) {
				_WorkingTiles[0].floor = 254;
				_WorkingTiles[0].walls[0] = 254;
				_WorkingTiles[0].walls[2] = 254;
			}
			if ( _WorkingTiles[4].walls[2] < 254 || _WorkingTiles[7].walls[2] < 254 ) {
				_WorkingTiles[1].floor = 254;
				_WorkingTiles[1].walls[0] = 254;
				_WorkingTiles[1].walls[1] = 254;
				_WorkingTiles[1].walls[2] = 254;
			}
			if ( _WorkingTiles[5].walls[2] < 254 || (_WorkingTiles[4].walls[1] < 254 && (_WorkingTiles[8].walls[2] < 254 || _WorkingTiles[7].walls[1] < 254 || _WorkingTiles[1].walls[1] < 254)) || _WorkingTiles[7].walls[2] < 254 ) {
				_WorkingTiles[2].floor = 254;
				_WorkingTiles[2].walls[1] = 254;
				_WorkingTiles[2].walls[2] = 254;
			}
			if ( _WorkingTiles[6].walls[2] < 254 || _WorkingTiles[7].walls[0] < 254 ) {
				_WorkingTiles[3].floor = 254;
				_WorkingTiles[3].walls[0] = 254;
				_WorkingTiles[3].walls[2] = 254;
			}
			if ( _WorkingTiles[7].walls[2] < 254 ) {
				_WorkingTiles[4].floor = 254;
				_WorkingTiles[4].walls[0] = 254;
				_WorkingTiles[4].walls[1] = 254;
				_WorkingTiles[4].walls[2] = 254;
			}
			if ( _WorkingTiles[8].walls[2] < 254 || _WorkingTiles[7].walls[1] < 254 ) {
				_WorkingTiles[5].floor = 254;
				_WorkingTiles[5].walls[1] = 254;
				_WorkingTiles[5].walls[2] = 254;
			}
			if ( _WorkingTiles[7].walls[0] < 254 ) {
				_WorkingTiles[6].floor = 254;
				_WorkingTiles[6].walls[0] = 254;
				_WorkingTiles[6].walls[2] = 254;
			}
			if ( _WorkingTiles[7].walls[1] < 254 ) {
				_WorkingTiles[8].floor = 254;
				_WorkingTiles[8].walls[1] = 254;
				_WorkingTiles[8].walls[2] = 254;
			}
			// update the global memory with the state of the floor and walls using normal drawing info
			//	0 | 1 | 2
			// 3 | 4 | 5
			// 6 | 7 | 8
			for ( n = 0; n < 9; ++n ) {
				Xpos = MyX + Automap_Tile_Offsets[MyFacing][n].xOff;      // characters x position
				Ypos = MyY + Automap_Tile_Offsets[MyFacing][n].yOff;    // characters y position
				Pos = Ypos * 16 + Xpos;   // compute the start of the 4 walls
				// Plain floor (0) is stored only for the player's own tile, so cells merely seen
				// keep NULL unless they hold a special floor.
				if ( _WorkingTiles[n].floor != 254 && (_WorkingTiles[n].floor != 0 || n == 7) )
					DataFloors[Pos] = _WorkingTiles[n].floor;
				for ( a = 0; a <= 2; ++a ) {
					if ( _WorkingTiles[n].walls[a] != 254 ) {
						Idx = newFacingArray[MyFacing][a];
						// do the looping through the new facing walls to determine the new wall position from adjustment above
						if ( Idx == 3 )
							DataWallsNorth[Pos] = _WorkingTiles[n].walls[a];
						else if ( Idx == 0 )
							DataWallsWest[Pos] = _WorkingTiles[n].walls[a];
						else if ( Idx == 2 ) {  // add the east wall to the west index + 1 if less than 15 east is at 15
							// East at (3,5): Pos 83, stored as the west wall of cell 84; at (15,5)
							// it goes to DataWallsEast[5].
							if ( Xpos < 15 )
								DataWallsWest[Pos + 1] = _WorkingTiles[n].walls[a];
							else
								DataWallsEast[Ypos] = _WorkingTiles[n].walls[a];
						}
						else {                 // add the south wall to the north index + 16 if less than 15
							if ( Ypos < 15 )
								DataWallsNorth[Pos + 16] = _WorkingTiles[n].walls[a];
							else
								DataWallsSouth[Xpos] = _WorkingTiles[n].walls[a];
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the whole overlay layer: earlier marks are cleared, then up to min(count,
		/// tiles.Length) cells are set to secretType.
		/// </summary>
		internal void ReceiveSecrets( ushort secretType, ushort count, System.Tuple<byte, byte>[] tiles, Serial casterSerial ) {
			ClearSecrets();
			if ( tiles == null || this.DataOverlays == null )
				return;
			int total = System.Math.Min( (int)count, tiles.Length );
			for ( int i = 0; i < total; ++i ) {
				var tile = tiles[i];
				if ( tile == null || tile.Item1 >= 16 || tile.Item2 >= 16 )
					continue;
				// Tile (3,5) lands at 3 + 5*16 = 83.
				int index = tile.Item1 + (tile.Item2 * 16);
				if ( index >= this.DataOverlays.Length )
					continue;
				this.DataOverlays[index] = (byte)secretType;
			}
		}

		internal void ClearSecrets() {
			// With null overlays the lifted comparison is false, so the loop does nothing.
			for ( int i = 0; i < this.DataOverlays?.Length; ++i )
				this.DataOverlays[i] = 0;
		}
	}
}
