/*
 * The DevKit's map viewer and editor (SubmodeDevKitMaps). Its Map menu sits beside the DevKit's
 * Mode menu: New starts an empty map, Load asks the server for its maps and shows their paths as
 * buttons (a click asks for that map), Save is the submode's. With a map loaded the editor shows
 * the dungeon's point of view (UiDungeonPOV, at twice the legacy size where the sub view has room)
 * from the editing position with the event ids of the tile over it, the mini map, the buttons
 * that turn and move it (as Q W E A S D do) and, as swatches, the values the map uses: the walls,
 * the wall items and the floors, the one of the wall faced and of the tile marked. A wall or wall item swatch sets the faced wall of the
 * tile, a floor swatch its floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Client.Modes.DevKit;
using BELRIRA.Legacy.Client.UI.Dungeon;

namespace BELRIRA.Legacy.Client.UI.DevKit
{
	internal class UiViewDevKitMaps : ASubViewDevKit<SubmodeDevKitMaps>
	{
		private const int SwatchSize = 18;

		private Label _EventIDs;
		private Frame _SwatchWalls, _SwatchWallItems, _SwatchFloors;

		internal UiDungeonPOV POV { get; private set; }

		// Public: ASubmodeDevKit makes its view with Activator, which finds public constructors.
		public UiViewDevKitMaps(SubmodeDevKitMaps mode, Point wh) : base(mode, wh)
		{
		}

		protected override void OnInitialize()
		{
			Mode.Mode.View.SetupMenu(true, new TopMenuElement("Map", true, true, null)
				.AddChild(new TopMenuElement("New", true, true, () => Mode.OnMenuNew()))
				.AddChild(new TopMenuElement("Load", true, true, () => Mode.OnMenuLoad()))
				.AddChild(new TopMenuElement("Save", true, true, () => Mode.OnMenuSave())));

			ChildAdd(4, 4, new Label(Width - 8, 12, Html.Build(Html.SpanDefaultFff, "Map: New starts a map, Load opens one of the server's.")));
		}

		internal override void ChildrenClear()
		{
			base.ChildrenClear();
			POV = null;
			_EventIDs = null;
			_SwatchWalls = _SwatchWallItems = _SwatchFloors = null;
		}

		internal void ShowMapList(IOrderedEnumerable<string> paths)
		{
			ChildrenClear();
			IsEnabled = true;

			var list = ChildAdd(4, 4, new ContainerScrollable(Math.Min(Width - 8, 320), Height - 8, Colors.EdgeBlack, Colors.Blackish));
			foreach (string path in paths)
				list.AddContainerItem(new Button(list.WidthForItems, 15, Html.Build(Html.SpanDefault000, path), c => Mode.RequestOpenPath(path)) { HueFill = Colors.GreyLight });
		}

		internal void LoadMapEditorControls()
		{
			ChildrenClear();
			IsEnabled = true;

			// Twice the legacy size where the sub view leaves room beside it for the mini map (117 wide, see below) and the buttons under it.
			int scale = Width - 8 >= 2 * 184 + 6 + 117 ? 2 : 1;
			POV = ChildAdd(4, 4, new UiDungeonPOV(184 * scale, 116 * scale, 184, 116, scale > 1));
			_EventIDs = POV.ChildAdd(2, 2, new Label(POV.Width - 4, 20, string.Empty) { DrawTextShadow = true });

			int x = POV.Right + 6, width = (Width - x - 8) / 3;
			ChildAdd(x, 4, new UiDungeonMapControl(Mode, false));
			int y = ChildLast.Y + 90 + 4; // the low-def mini map draws 117 x 90 from its corner (Draw_LoDef), past its 96 x 80

			string[] captions = { "Turn L", "Fwd", "Turn R", "Left", "Back", "Right" };
			ControlEventHandler[] moves = { Mode.BtnTurnLeft_OnClick, Mode.BtnMoveForward_OnClick, Mode.BtnTurnRight_OnClick, Mode.BtnMoveLeft_OnClick, Mode.BtnMoveBack_OnClick, Mode.BtnMoveRight_OnClick };
			for (int i = 0; i < moves.Length; i++)
				this.CreateButton_Standard(x + (i % 3) * (width + 2), y + (i / 3) * 15, width, 13, Html.Build(Html.SpanDefault000, captions[i]), Colors.GreyMedium, null, moves[i]);

			y = Math.Max(POV.Bottom, y + 30) + 4;
			_SwatchWalls = AddSwatchRow("Walls", y);
			_SwatchWallItems = AddSwatchRow("Items", y + SwatchSize + 3);
			_SwatchFloors = AddSwatchRow("Floors", y + 2 * (SwatchSize + 3));
		}

		private Frame AddSwatchRow(string caption, int y)
		{
			ChildAdd(4, y + 4, new Label(44, 12, Html.Build(Html.SpanDefaultFff, caption)));
			return ChildAdd(50, y, new Frame(Width - 54, SwatchSize, Colors.EdgeBlack, Colors.Blackish) { WillExpandToFitContents = false });
		}

		/// <summary>
		/// The event ids of the tile at the editing position.
		/// </summary>
		internal void UpdateEventIDs()
		{
			QuarizaMapTile tile = Mode.CurrentTile;
			if (_EventIDs == null || tile == null)
				return;

			_EventIDs.Caption = Html.Build(Html.SpanDefaultFff,
				$"Tile event {tile.EventTile}, encounter {tile.EventEncounter}<br/>",
				$"Faces: N {tile.EventNorthFace}, E {tile.EventEastFace}, S {tile.EventSouthFace}, W {tile.EventWestFace}");
		}

		/// <summary>
		/// Fills the swatch rows with the values the map uses (and no wall, no item, and the
		/// special floors), marking those of the wall faced and of the tile.
		/// </summary>
		internal void UpdateSwatches(QuarizaMap map, MapPoint position)
		{
			if (_SwatchWalls == null || map == null || position == null)
				return;

			map.GetTile(position.X, position.Y).GetWallByFacing(position.Facing, EDirection4.North, out byte item, out byte wall);
			QuarizaMapTile[] tiles = map.Tiles;
			FillSwatches(_SwatchWalls, tiles.SelectMany(t => new[] { t.WallNorth, t.WallEast, t.WallSouth, t.WallWest }).Append((byte)0), wall, Mode.SwatchWalls_OnClick);
			FillSwatches(_SwatchWallItems, tiles.SelectMany(t => new[] { t.DecoNorth, t.DecoEast, t.DecoSouth, t.DecoWest }).Append((byte)0), item, Mode.SwatchWallItems_OnClick);
			FillSwatches(_SwatchFloors, tiles.Select(t => t.Floor).Concat(new byte[] { QuarizaMapTile.FloorPit, QuarizaMapTile.FloorLava, QuarizaMapTile.FloorWater }), map.GetTile(position.X, position.Y).Floor, Mode.SwatchFloors_OnClick);
		}

		private static void FillSwatches(Frame row, IEnumerable<byte> values, byte current, Action<int> onClick)
		{
			row.ChildrenClear();
			int x = 0;
			foreach (byte value in values.Distinct().OrderBy(v => v))
			{
				row.ChildAdd(x, 0, new Button(SwatchSize, SwatchSize, Html.Build(Html.SpanSmall222, value), c => onClick(c.ID))
				{
					ID = value,
					HueFill = value == current ? Colors.UiNeutralGold : Colors.GreyLight
				});
				x += SwatchSize + 2;
			}
		}
	}
}
