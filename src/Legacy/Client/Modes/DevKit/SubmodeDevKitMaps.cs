/*
 * Runs the dev-kit map screen. It asks the server for a list of map paths, loads the map data the
 * server sends back, and lets the user walk a position around the map while painting walls, wall
 * decorations and floors on the current tile. Keyboard keys and on-screen buttons both go through
 * QuarizaMoveHelper, which calls back into OnMove or OnFacing. Every change to the map or position
 * sets _MustUpdatePOV, and the next Update refreshes the view, swatches and automap once, then
 * clears it.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets.Maps;
using BELRIRA.Core;
using BELRIRA.Core.Data;
using BELRIRA.Core.Input;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.DevKit;
using BELRIRA.Legacy.DevKit;
using BELRIRA.Legacy.Maps.Yserbius;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Packets;
using BELRIRA.Packets.DevKit;

namespace BELRIRA.Legacy.Client.Modes.DevKit
{
	internal class SubmodeDevKitMaps : ASubmodeDevKit<UiViewDevKitMaps>, IHasDataForMiniMap
	{
		private QuarizaMap _Map;
		/// <summary>
		/// Set to -1 for a new map and to 1 for any server-loaded map; it is only passed on to
		/// AutomapData.
		/// </summary>
		private int _MapIndex = 1;
		/// <summary>
		/// Dirty flag read and cleared by Update; it starts true so the first frame refreshes the
		/// view.
		/// </summary>
		private bool _MustUpdatePOV = true;
		private bool _IsEdited;

		public AutomapData CurrentAutomapData { get; private set; }
		internal QuarizaMap Map
		{
			get { return _Map; }
		}
		/// <summary>
		/// Null when no map is loaded, through the null-conditional call.
		/// </summary>
		internal QuarizaMapTile CurrentTile
		{
			get { return this._Map?.GetTile(_MyPosition.X, _MyPosition.Y); }
		}

		private MapPoint _MyPosition;
		public List<SerialWithPosition> ClientsOnMap { get; private set; } = new List<SerialWithPosition>();

		public SubmodeDevKitMaps(ModeDevKit parent)
			: base(parent)
		{
		}
		
		internal override void OnReceiveDevKitPacket(SmsgDevKit p)
		{
			switch (p.MsgType)
			{
				case EDevKitMsgs.EnumerateMaps:
					OnReceiveMapList(p.Reader);
					break;

				case EDevKitMsgs.MapDataRequest:
					OnReceiveMapData(p.Reader);
					break;
			}
		}

		/// <summary>
		/// The server writes a true before each name and a false to end the list; the names are
		/// sorted with the default string ordering before display.
		/// </summary>
		private void OnReceiveMapList(PacketReader reader)
		{
			List<string> li = new List<string>();
			while (reader.ReadBool())
			{
				li.Add(reader.ReadAsciiPrefix());
			}

			View.ShowMapList(li.OrderBy(d => d));
		}
		
		private void OnReceiveMapData(PacketReader reader)
		{
			// yep that's path
			string path = reader.ReadAsciiPrefix();
			// Fields are read in the server's write order: path, success flag, then the map itself
			// from the same reader. On failure the previously loaded map stays in place.
			bool success = reader.ReadBool();
			if (!success)
			{
				Msgbox.Show("Could not load map");
				return;
			}

			// Loaded maps always get index 1, whatever their path.
			int mapIndex = 1;
			QuarizaMap map = new QuarizaMap(reader, null);
			this.LoadMap(map, mapIndex, path);

			// Position resets to the origin facing east, and a freshly loaded map is not marked as
			// edited.
			_MyPosition = new MapPoint(0, 0, 0, EDirection4.East);
			View.LoadMapEditorControls();
			_IsEdited = false;
		}

		internal void OnMenuNew()
		{
			NewMap();
			_MyPosition = new MapPoint(0, 0, 0, EDirection4.East);
			View.LoadMapEditorControls();
			// A new map counts as edited from the start.
			_IsEdited = true;
		}

		internal void OnMenuLoad()
		{
			// The view stays cleared and disabled while waiting for the server's EnumerateMaps
			// reply, which arrives through OnReceiveDevKitPacket.
			View.ChildrenClear();
			View.IsEnabled = false;
			// Request the server send us the list
			CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDevKitEnumMapsRequest()); 
			_IsEdited = false;
		}

		internal void OnMenuSave()
		{
			if (_IsEdited)
			{
				// Nothing is written; the flag is cleared after the message, so another save shows
				// nothing until a further edit.
				Msgbox.Show("Save not implemented. Yet.");
				_IsEdited = false;
			}
		}

		internal void RequestOpenPath(string path)
		{
			// The reply comes back as MapDataRequest and is handled by OnReceiveMapData.
			CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDevKitRequestMapData(path));
		}
		
		internal override void Update(double totalSeconds, double frameSeconds)
		{
			// Remember that this is the devkit version, no weapon equips, no tancos, no clocks, no time 
			this.HandleKeyboardInput();

			// Input runs first so that moves made this frame are drawn in the same frame; the
			// null-conditional calls let this run before the view or automap exists.
			if (_MustUpdatePOV)
			{
				_MustUpdatePOV = false;

				View?.POV?.UpdateData(_Map, _MyPosition);
				View?.UpdateEventIDs();
				View?.UpdateSwatches(_Map, _MyPosition);

				this.CurrentAutomapData?.Update(this._Map, this._MyPosition);
			}
		}

		private void HandleKeyboardInput()
		{
			// Keys are ignored until a map exists.
			if (_Map == null)
				return;
			// Each key is tested separately, so several keys pressed together all act in one
			// frame, in the order Q, W, E, A, S, D.
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.Q))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.TurnLeft, OnMove, OnFacing);
			}
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.W))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Forward, OnMove, OnFacing);
			}
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.E))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.TurnRight, OnMove, OnFacing);
			}
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.A))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Left, OnMove, OnFacing);
			}
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.S))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Back, OnMove, OnFacing);
			}
			if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.D))
			{
				QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Right, OnMove, OnFacing);
			}
		}

		/// <summary>
		/// Buttons use the same helper and callbacks as the keys.
		/// </summary>
		internal void BtnTurnLeft_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.TurnLeft, OnMove, OnFacing);
		}

		internal void BtnMoveForward_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Forward, OnMove, OnFacing);
		}

		internal void BtnTurnRight_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.TurnRight, OnMove, OnFacing);
		}

		internal void BtnMoveLeft_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Left, OnMove, OnFacing);
		}

		internal void BtnMoveBack_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Back, OnMove, OnFacing);
		}

		internal void BtnMoveRight_OnClick(AControl control)
		{
			QuarizaMoveHelper.DoMoveActionCallback(_MyPosition.Facing, EMoveActionType.Right, OnMove, OnFacing);
		}

		internal void SwatchWalls_OnClick(int swatchID)
		{
			// The wall painted is the one the position faces. Swatch IDs are cast to byte, so 300
			// would store 44.
			QuarizaMapTile ct = this._Map.GetTile(_MyPosition.X, _MyPosition.Y);

			switch (this._MyPosition.Facing)
			{
				case EDirection4.North:
					ct.WallNorth = (byte)swatchID;
					break;

				case EDirection4.East:
					ct.WallEast = (byte)swatchID;
					break;

				case EDirection4.South:
					ct.WallSouth = (byte)swatchID;
					break;

				case EDirection4.West:
					ct.WallWest = (byte)swatchID;
					break;
			}

			_MustUpdatePOV = true;
			_IsEdited = true;
		}

		internal void SwatchWallItems_OnClick(int swatchID)
		{
			// Same facing rule as for walls, but writing the decoration bytes.
			QuarizaMapTile ct = this._Map.GetTile(_MyPosition.X, _MyPosition.Y);

			switch (this._MyPosition.Facing)
			{
				case EDirection4.North:
					ct.DecoNorth = (byte)swatchID;
					break;

				case EDirection4.East:
					ct.DecoEast = (byte)swatchID;
					break;

				case EDirection4.South:
					ct.DecoSouth = (byte)swatchID;
					break;

				case EDirection4.West:
					ct.DecoWest = (byte)swatchID;
					break;
			}

			_MustUpdatePOV = true;
			_IsEdited = true;
		}

		internal void SwatchFloors_OnClick(int swatchID)
		{
			// Floors have no direction, so only the current tile's floor byte changes.
			this._Map.GetTile(_MyPosition.X, _MyPosition.Y).Floor = (byte)swatchID;

			_MustUpdatePOV = true;
			_IsEdited = true;
		}

		/// <summary>
		/// AutomapData is rebuilt and filled from the whole map so the minimap matches the new map
		/// at once.
		/// </summary>
		private void NewMap()
		{
			_MapIndex = -1;

			this._Map = new QuarizaMap();
			CurrentAutomapData = new AutomapData(_MapIndex, null, -1);
			this.CurrentAutomapData.UpdateEntireMap(this._Map);

			_MustUpdatePOV = true;
		}

		/// <summary>
		/// Same steps as NewMap but keeps the caller's index; the path is not stored.
		/// </summary>
		private void LoadMap(QuarizaMap map, int index, string path)
		{
			_MapIndex = index;

			this._Map = map;
			CurrentAutomapData = new AutomapData(_MapIndex, null, -1);
			this.CurrentAutomapData.UpdateEntireMap(this._Map);

			_MustUpdatePOV = true;
		}

		private void OnMove(EDirection4 direction)
		{
			MapPoint dest = MapPoint.GetNextTileFromDirection(_MyPosition, direction);
			// A destination with X or Y below zero, or at or beyond the map's Width or Height, is
			// ignored, and the position and dirty flag stay unchanged.
			if (dest.X < 0 || dest.X >= _Map.Width ||
				dest.Y < 0 || dest.Y >= _Map.Height)
			{
				// This "movement" moves us off the map, so we do nothing
				return;
			}
			_MyPosition = dest;
			_MustUpdatePOV = true;
		}

		private void OnFacing(EDirection4 direction)
		{
			// Turning changes only the facing; the position stays the same.
			_MyPosition.Facing = direction;
			_MustUpdatePOV = true;
		}
	}
}
