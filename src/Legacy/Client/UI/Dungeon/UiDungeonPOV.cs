/*
 * The dungeon's point of view as the legacy game drew it: a flat picture of baseWidth by baseHeight
 * (184 by 116) made of the walls, floors and things of the sixteen tiles in view, painted from the
 * back to the front. It is not UiDungeonPOV3D, the 3D camera test scene of ModePov3D: that one
 * draws a fixed checkerboard, this one the map. Lo-res draws the picture at its size; hi-res scales
 * it to the control's height, centred, cropping what a narrower control cannot show.
 *
 * UpdateData reads the map around a position into view slots: UiDungeonPOVOffset.ViewOffsets
 * names each tile in view (steps forward and to the right of the facing), the index of its front
 * wall and floor (0..15) and of its left and right walls (0..11) where those can be seen. Walls
 * are read relative to the facing (AMapTile.GetWallByFacing). Each wall is a face of a tile in
 * perspective: a front wall is a rectangle, a side wall a run of columns between the tile's near
 * and far edges. UiDungeonPOVClip marks where the end of a wall shows, because the three slots
 * that would hide it are empty; that end is drawn as a dark edge.
 *
 * Map diffs change what is seen for the position they came with (the view drops them on each
 * move, and the server sends those of the new view). Facing 0..3 of a diff is a face of tile X, Y
 * (North, East, South, West): its wall item is Value (0 takes the map's away). Facing 4 is the
 * floor of the tile: Value is the thing lying there. Facing 5..8 is the face Facing - 5 made
 * invisible when Value is not 0: its wall is not drawn. The thing on the party's own tile cannot
 * be seen on the floor ahead: DrawDecoOverlay holds it (0 for none) and it is drawn in front.
 *
 * Art is the running game's (GameSafe.TexturePath): Textures\Pov\wall-NN.png for wall type NN,
 * deco-NN.png for a wall item, floor-NNN.png for a floor type, floordeco-NNN.png for a floor
 * decoration, item-NNN.png for a thing on the floor. Missing art falls back to plain shapes in a
 * plain hue; everything is darkened with distance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Maps.Yserbius;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiDungeonPOV : AControl
	{
		private const float FocalX = 60f, FocalY = 50f, NearZ = 0.3f;
		private const int DiffFloor = 4, DiffInvisibleFirst = 5;

		// Outer columns before inner ones, far rows before near ones.
		private static readonly int[] DrawOrder = { 0, 4, 1, 3, 2, 5, 9, 6, 8, 7, 10, 12, 11, 13, 15, 14 };

		private static readonly Color HueCeiling = new Color(40, 36, 44), HueFloor = new Color(72, 64, 56);
		private static readonly Color HueWall = new Color(150, 146, 140), HueDeco = new Color(70, 44, 24), HueThing = new Color(200, 180, 90);

		private readonly int _BaseWidth, _BaseHeight;
		private readonly bool _IsHiRes;
		private readonly Dictionary<string, IBelriraTexture> _Textures = new Dictionary<string, IBelriraTexture>();

		private readonly Dictionary<(int X, int Y, int Face), byte> _WallItems = new Dictionary<(int, int, int), byte>();
		private readonly HashSet<(int X, int Y, int Face)> _InvisibleWalls = new HashSet<(int, int, int)>();
		private readonly Dictionary<(int X, int Y), byte> _FloorItems = new Dictionary<(int, int), byte>();

		internal readonly byte[] FlatWalls = new byte[16], FlatItems = new byte[16];
		internal readonly byte[] SideWalls = new byte[12], SideItems = new byte[12];
		internal readonly byte[] Floors = new byte[16], FloorDecos = new byte[16], FloorItems = new byte[16];

		/// <summary>
		/// The thing on the party's own tile, drawn in front of the view; 0 for none.
		/// </summary>
		internal int DrawDecoOverlay { get; private set; }

		internal override bool WillExpandToFitContents => false;

		internal UiDungeonPOV(int width, int height, int baseWidth, int baseHeight, bool isHiRes)
		{
			Size = new Point(width, height);
			_BaseWidth = baseWidth;
			_BaseHeight = baseHeight;
			_IsHiRes = isHiRes;
		}

		#region View data

		/// <summary>
		/// Reads the tiles in view of the point into the slots; no map or no point leaves them empty.
		/// </summary>
		internal void UpdateData(QuarizaMap map, MapPoint point)
		{
			Array.Clear(FlatWalls); Array.Clear(FlatItems); Array.Clear(SideWalls); Array.Clear(SideItems);
			Array.Clear(Floors); Array.Clear(FloorDecos); Array.Clear(FloorItems);
			DrawDecoOverlay = 0;
			if (map == null || point == null)
				return;

			MapPoint.GetForwardAndRight(point, out OrientedPoint steps);
			for (int i = 0; i < UiDungeonPOVOffset.ViewOffsets.Length; i++)
			{
				UiDungeonPOVOffset o = UiDungeonPOVOffset.ViewOffsets[i];
				int x = point.X + steps.Forward.X * o.OffsetForward + steps.Right.X * o.OffsetRight;
				int y = point.Y + steps.Forward.Y * o.OffsetForward + steps.Right.Y * o.OffsetRight;
				QuarizaMapTile tile = map.GetTile(x, y);

				int f = o.TileFacingWallAndFloor;
				ReadFace(tile, x, y, point.Facing, EDirection4.North, out FlatWalls[f], out FlatItems[f]);
				if (o.TileLeftWall >= 0)
					ReadFace(tile, x, y, point.Facing, EDirection4.West, out SideWalls[o.TileLeftWall], out SideItems[o.TileLeftWall]);
				if (o.TileRightWall >= 0)
					ReadFace(tile, x, y, point.Facing, EDirection4.East, out SideWalls[o.TileRightWall], out SideItems[o.TileRightWall]);

				Floors[f] = tile.Floor;
				FloorDecos[f] = tile.FloorDeco;
				FloorItems[f] = _FloorItems.TryGetValue((x, y), out byte thing) ? thing : (byte)0;
				if (o.OffsetForward == 0 && o.OffsetRight == 0)
					DrawDecoOverlay = FloorItems[f];
			}
		}

		/// <summary>
		/// The wall and wall item of a face given relative to the facing (North ahead), with the
		/// diffs applied to the face it is on the map.
		/// </summary>
		private void ReadFace(QuarizaMapTile tile, int x, int y, EDirection4 facing, EDirection4 relative, out byte wall, out byte item)
		{
			tile.GetWallByFacing(facing, relative, out item, out wall);
			int face = ((int)relative + (int)facing) % 4;
			if (_InvisibleWalls.Contains((x, y, face)))
				wall = 0;
			if (_WallItems.TryGetValue((x, y, face), out byte diffItem))
				item = diffItem;
		}

		internal void MapDiffs_ResetAll()
		{
			_WallItems.Clear();
			_InvisibleWalls.Clear();
			_FloorItems.Clear();
		}

		internal void MapDiffs_AddInvisibleWalls(MapDiff diff, MapPoint myPosition)
		{
			if (diff.Facing >= DiffInvisibleFirst && diff.Facing < DiffInvisibleFirst + 4 && diff.Value != 0 && IsInView(diff, myPosition))
				_InvisibleWalls.Add((diff.X, diff.Y, diff.Facing - DiffInvisibleFirst));
		}

		internal void MapDiffs_AddWallItems(MapDiff diff, MapPoint myPosition)
		{
			if (diff.Facing < 4 && IsInView(diff, myPosition))
				_WallItems[(diff.X, diff.Y, diff.Facing)] = diff.Value;
		}

		internal void MapDiffs_AddFloorItems(MapDiff diff, MapPoint myPosition)
		{
			if (diff.Facing == DiffFloor && IsInView(diff, myPosition))
				_FloorItems[(diff.X, diff.Y)] = diff.Value;
		}

		/// <summary>
		/// Whether the diff's tile is one of those seen from the position.
		/// </summary>
		private static bool IsInView(MapDiff diff, MapPoint position)
		{
			if (position == null)
				return false;

			MapPoint.GetForwardAndRight(position, out OrientedPoint steps);
			int dx = diff.X - position.X, dy = diff.Y - position.Y;
			int forward = dx * steps.Forward.X + dy * steps.Forward.Y;
			int right = dx * steps.Right.X + dy * steps.Right.Y;
			foreach (UiDungeonPOVOffset o in UiDungeonPOVOffset.ViewOffsets)
				if (o.OffsetForward == forward && o.OffsetRight == right)
					return true;
			return false;
		}

		#endregion

		#region Drawing

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			float scale = _IsHiRes ? (float)Height / _BaseHeight : 1f;
			Vector2 origin = new Vector2(position.X + (Width - _BaseWidth * scale) / 2f, position.Y + (Height - _BaseHeight * scale) / 2f);
			var painter = new Painter(batch, origin, scale, _BaseWidth / 2f, _BaseHeight / 2f);

			batch.SetScissorRect(new Rectangle(position.X, position.Y, Width, Height));
			painter.Fill(BelriraTexture.PixelOpaque, 0, 0, _BaseWidth, _BaseHeight / 2f, HueCeiling);
			painter.Fill(BelriraTexture.PixelOpaque, 0, _BaseHeight / 2f, _BaseWidth, _BaseHeight / 2f, HueFloor);

			foreach (int i in DrawOrder)
				DrawSlot(painter, i);

			if (DrawDecoOverlay != 0)
				painter.Thing(Art($"item-{DrawDecoOverlay:D3}"), 0, 2 * NearZ, 0.8f, 0.5f, HueThing);
			batch.SetScissorRect(null);

			base.Draw(batch, position, totalSeconds);
		}

		private void DrawSlot(Painter painter, int i)
		{
			UiDungeonPOVOffset o = UiDungeonPOVOffset.ViewOffsets[i];
			int f = o.TileFacingWallAndFloor;
			float r = o.OffsetRight, zFar = o.OffsetForward + 0.5f, zNear = Math.Max(o.OffsetForward - 0.5f, NearZ);

			if (Floors[f] >= QuarizaMapTile.FloorPit)
				painter.Floor(Art($"floor-{Floors[f]:D3}"), r, zNear, zFar, FloorHue(Floors[f]));

			if (FlatWalls[f] != 0)
			{
				painter.Flat(Art($"wall-{FlatWalls[f]:D2}"), r, zFar, HueWall, 0f, 1f);
				if (FlatItems[f] != 0)
					painter.Flat(Art($"deco-{FlatItems[f]:D2}"), r, zFar, HueDeco, 0.25f, 0.8f);

				UiDungeonPOVClip clip = UiDungeonPOVClip.Flats[f];
				if (clip != null && FlatWalls[clip.FlatAbsentReq] == 0 && SideWalls[clip.SideAbsentReq] == 0 && SideWalls[clip.AbsentReq2] == 0)
					painter.Edge(clip.IsClipOnRight ? r + 0.5f : r - 0.5f, zFar);
			}

			if (o.OffsetForward > 0)
			{
				if (FloorDecos[f] != 0)
					painter.Thing(Art($"floordeco-{FloorDecos[f]:D3}"), r, o.OffsetForward, 0.4f, 1f, HueWall);
				if (FloorItems[f] != 0)
					painter.Thing(Art($"item-{FloorItems[f]:D3}"), r, o.OffsetForward, 0.3f, 0.3f, HueThing);
			}

			if (o.TileLeftWall >= 0)
				DrawSide(painter, o.TileLeftWall, r - 0.5f, zNear, zFar);
			if (o.TileRightWall >= 0)
				DrawSide(painter, o.TileRightWall, r + 0.5f, zNear, zFar);
		}

		private void DrawSide(Painter painter, int s, float worldX, float zNear, float zFar)
		{
			if (SideWalls[s] == 0)
				return;

			painter.Side(Art($"wall-{SideWalls[s]:D2}"), worldX, zNear, zFar, HueWall, 0f, 1f);
			if (SideItems[s] != 0)
				painter.Side(Art($"deco-{SideItems[s]:D2}"), worldX, zNear, zFar, HueDeco, 0.25f, 0.8f);

			UiDungeonPOVClip clip = UiDungeonPOVClip.Sides[s];
			if (clip != null && FlatWalls[clip.FlatAbsentReq] == 0 && SideWalls[clip.SideAbsentReq] == 0 && FlatWalls[clip.AbsentReq2] == 0)
				painter.Edge(worldX, zNear);
		}

		private static Color FloorHue(byte floor)
		{
			switch (floor)
			{
				case QuarizaMapTile.FloorPit: return Color.Black;
				case QuarizaMapTile.FloorLava: return new Color(200, 60, 20);
				case QuarizaMapTile.FloorWater: return new Color(30, 60, 160);
				default: return HueFloor;
			}
		}

		/// <summary>
		/// The game's art of that name, or null (then a plain shape is drawn); misses are kept too.
		/// </summary>
		private IBelriraTexture Art(string name)
		{
			if (!_Textures.TryGetValue(name, out IBelriraTexture texture))
				_Textures[name] = texture = BelriraTexture.FromFile(GameSafe.TexturePath($"Textures\\Pov\\{name}.png"));
			return texture;
		}

		/// <summary>
		/// Draws in the picture's units: x to the right of the centre over z ahead, times the focal
		/// length, gives the column; a wall stands from half a tile below the eye to half above.
		/// </summary>
		private readonly struct Painter
		{
			private readonly IUIDisplayBatch _Batch;
			private readonly Vector2 _Origin;
			private readonly float _Scale, _Cx, _Cy;

			internal Painter(IUIDisplayBatch batch, Vector2 origin, float scale, float cx, float cy)
			{
				_Batch = batch; _Origin = origin; _Scale = scale; _Cx = cx; _Cy = cy;
			}

			private float ScreenX(float worldX, float z) => _Cx + worldX / z * FocalX;

			private static float HalfHeight(float z) => 0.5f / z * FocalY;

			private static Color Shade(Color hue, float z)
			{
				float light = MathHelper.Clamp(1f - (z - 0.5f) / 4.5f, 0.25f, 1f);
				return new Color((int)(hue.R * light), (int)(hue.G * light), (int)(hue.B * light));
			}

			internal void Fill(IBelriraTexture texture, float x, float y, float w, float h, Color hue, Vector4? uv = null)
			{
				if (w <= 0 || h <= 0)
					return;
				_Batch.DrawUI(texture, new Vector3(_Origin.X + x * _Scale, _Origin.Y + y * _Scale, 0), new Vector2(w * _Scale, h * _Scale), uv ?? new Vector4(0, 0, 1, 1), hue);
			}

			/// <summary>
			/// The face across the view at depth z of the column r; with art the whole face,
			/// else the part from inset to 1 - inset across and from top (0..1) down.
			/// </summary>
			internal void Flat(IBelriraTexture texture, float r, float z, Color hue, float inset, float top)
			{
				float x0 = ScreenX(r - 0.5f, z), x1 = ScreenX(r + 0.5f, z), hh = HalfHeight(z);
				if (texture != null)
					Fill(texture, x0, _Cy - hh, x1 - x0, 2 * hh, Shade(Color.White, z));
				else
					Fill(BelriraTexture.PixelOpaque, x0 + (x1 - x0) * inset, _Cy - hh + 2 * hh * (1 - top), (x1 - x0) * (1 - 2 * inset), 2 * hh * top, Shade(hue, z));
			}

			/// <summary>
			/// The face along the view at worldX from zNear to zFar, one column of the picture at a
			/// time, each as tall as the face is at its depth.
			/// </summary>
			internal void Side(IBelriraTexture texture, float worldX, float zNear, float zFar, Color hue, float inset, float top)
			{
				float a = ScreenX(worldX, zNear), b = ScreenX(worldX, zFar);
				int from = (int)Math.Max(0, Math.Floor(Math.Min(a, b))), to = (int)Math.Min(2 * _Cx, Math.Ceiling(Math.Max(a, b)));
				for (int column = from; column < to; column++)
				{
					float dx = column + 0.5f - _Cx;
					if (dx == 0 || Math.Sign(dx) != Math.Sign(worldX))
						continue;
					float z = worldX * FocalX / dx, u = (z - zNear) / (zFar - zNear), hh = HalfHeight(z);
					if (texture != null)
						Fill(texture, column, _Cy - hh, 1, 2 * hh, Shade(Color.White, z), new Vector4(u, 0, Math.Min(1f, u + 1f / Math.Max(1f, to - from)), 1));
					else if (u >= inset && u <= 1 - inset)
						Fill(BelriraTexture.PixelOpaque, column, _Cy - hh + 2 * hh * (1 - top), 1, 2 * hh * top, Shade(hue, z));
				}
			}

			/// <summary>
			/// The floor of the column r between the depths, one row of the picture at a time.
			/// </summary>
			internal void Floor(IBelriraTexture texture, float r, float zNear, float zFar, Color hue)
			{
				int from = (int)Math.Floor(_Cy + HalfHeight(zFar)), to = (int)Math.Min(2 * _Cy, Math.Ceiling(_Cy + HalfHeight(zNear)));
				for (int row = from; row < to; row++)
				{
					float z = 0.5f * FocalY / (row + 0.5f - _Cy), x0 = ScreenX(r - 0.5f, z), x1 = ScreenX(r + 0.5f, z);
					Fill(texture ?? BelriraTexture.PixelOpaque, x0, row, x1 - x0, 1, Shade(texture != null ? Color.White : hue, z));
				}
			}

			/// <summary>
			/// Something standing on the floor at the centre of column r, depth z: width and
			/// height in tiles.
			/// </summary>
			internal void Thing(IBelriraTexture texture, float r, float z, float width, float height, Color hue)
			{
				float x = ScreenX(r, z), w = width / z * FocalX, h = 2 * HalfHeight(z) * height, bottom = _Cy + HalfHeight(z);
				Fill(texture ?? BelriraTexture.PixelOpaque, x - w / 2, bottom - h, w, h, Shade(texture != null ? Color.White : hue, z));
			}

			/// <summary>
			/// The end of a wall seen side on: a dark line the height of a wall at that point.
			/// </summary>
			internal void Edge(float worldX, float z)
			{
				float x = ScreenX(worldX, z), hh = HalfHeight(z);
				Fill(BelriraTexture.PixelOpaque, x - 0.5f, _Cy - hh, 1, 2 * hh, Colors.EdgeBlack);
			}
		}

		#endregion
	}
}
