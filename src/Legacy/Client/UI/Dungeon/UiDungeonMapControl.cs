/*
 * Draws a dungeon automap as a 16×16 grid of cells, in either a high-definition or a
 * low-definition style chosen once at construction. Each frame, Draw reads the current AutomapData
 * from the supplied dungeon source and draws floors, walls, overlays and player markers as tiles
 * cut from one texture atlas per style. Update runs before Draw and keeps the map-name label in
 * step with the ClientState map index. The label exists only in the high-definition style, so its
 * presence also marks which style is active.
 */
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Assets.Maps;
using BELRIRA.Core;
using BELRIRA.Core.Audio;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Dungeon;

internal class UiDungeonMapControl : AControl
{
    #region Members

    /// <summary>
    /// Source of the automap data and of the other clients' positions; it is read on every Draw
    /// rather than cached.
    /// </summary>
    private readonly IHasDataForMiniMap _Dungeon;
    /// <summary>
    /// Atlas for the low-definition style; every source rectangle in Draw_LoDef and
    /// DrawPlayerFigure refers to it.
    /// </summary>
    private readonly IBelriraTexture _TextureLo;
    /// <summary>
    /// Atlas for the high-definition style, used only by Draw_HiDef.
    /// </summary>
    private readonly IBelriraTexture _TextureHi;
    private readonly bool _IsHiDef;
    /// <summary>
    /// Stays null in the low-definition style, and Update relies on that to skip the label refresh.
    /// </summary>
    private readonly Label _LblMapName;
    /// <summary>
    /// Index of the map whose name the label shows; -1 until a valid index has been seen.
    /// </summary>
    private int _MapIndex = -1;

    #endregion

    internal UiDungeonMapControl(IHasDataForMiniMap dungeon, bool isHiDef)
    {
        Layer = UILayer.OverDefault;
        _IsHiDef = isHiDef;
        _Dungeon = dungeon;
        _TextureLo = BelriraTexture.FromFile(GameSafe.TexturePath("Textures/automap.png"));
        _TextureHi = BelriraTexture.FromFile("Common/Textures/DungeonUI/automap-hidef.png");

        // The high-definition style is 115×130 so that a 12-pixel name row fits above the grid.
        // The low-definition style is 96×80, exactly 16 cells of 6×5.
        if (_IsHiDef)
        {
            Width = 115;
            Height = 130;

            _LblMapName = ChildAdd(0, 3, new Label(Width, 12, string.Empty)
            {
                DrawTextShadow = true
            });
        }
        else
        {
            Width = 96;
            Height = 80;
        }
    }

    internal override void Update(double totalSeconds, double frameSeconds)
    {
        if (_LblMapName != null)
        {
            int mapIndex = CoreBusServices.Get<ClientState>(optional: false)?.MapIndex ?? -1;
            // The caption is rebuilt only when the index changes, and an index of -1 leaves the
            // old name in place. For example, staying on map 4 builds the caption once, and moving
            // to map 5 builds it once more.
            if (mapIndex != -1 && mapIndex != _MapIndex)
            {
                _MapIndex = mapIndex;

                _LblMapName.Caption = Html.Build(Html.Center, GameSafe.MapName(_MapIndex));
            }
        }

        base.Update(totalSeconds, frameSeconds);
    }

    internal override void Draw([NotNull] IUIDisplayBatch batch, Point position, double totalSeconds)
    {
        AutomapData data = _Dungeon?.CurrentAutomapData;
        if (data != null)
        {
            if (_IsHiDef)
            {
                // High-definition tiles are 16 pixels wide but placed 7 pixels apart, so the outer
                // tiles extend past the control. The scissor rectangle clips them to the control
                // bounds, and it is cleared again before base.Draw draws the label.
                batch.SetScissorRect(new Rectangle(position.X, position.Y, Width, Height));

                // The grid starts 15 pixels down to leave the top band for the map-name label.
                Draw_HiDef(batch, position + new Point(0, 15), data);

                batch.SetScissorRect(null);
            }
            else
            {
                Draw_LoDef(batch, position, data);
            }
        }

        base.Draw(batch, position, totalSeconds);
    }

    private void Draw_HiDef([NotNull] IUIDisplayBatch batch, Point position, [NotNull] AutomapData data)
    {
        Vector2 area = new(16f, 16f);

        // Cell i sits at column i % 16 and row i / 16. For example, i = 37 is column 5, row 2,
        // drawn 35 pixels right and 14 down.
        for (int i = 0; i <= 255; i++)
        {
            int col = i % 16;
            int row = i / 16;

            Vector3 blockPosition = new(7 * col + position.X, 7 * row + position.Y, 0f);

            byte floor = data.DataFloors[i];

            // Floor values 0, 15 and 16 share one base tile. Any floor value outside these six
            // gets no base tile here.
            switch (floor)
            {
                case 15:
                case 0:
                case 16:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(16, 32, 32, 48));
                    break;
                case 12:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(32, 32, 48, 48));
                    break;
                case 13:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(48, 32, 64, 48));
                    break;
                case 14:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(64, 32, 80, 48));
                    break;
            }

            byte wallN = data.DataWallsNorth[i];
            byte wallW = data.DataWallsWest[i];

            // Each of these flags is true at a grid edge or when a neighbouring wall entry is not
            // 255. The edge test comes before each array read so that the ||-chain stops before an
            // index outside 0..255.
            bool ndN = row < 1 || data.DataWallsWest[i - 16] != 255 || col < 1 || data.DataWallsNorth[i - 1] != 255;
            bool ndNe = row < 1 || data.DataWallsWest[i - 15] != 255 || col > 14 || data.DataWallsNorth[i + 1] != 255 || row > 14 || data.DataWallsWest[i + 1] != 255;
            bool ndNw = row > 14 || data.DataWallsWest[i + 16] != 255 || col < 1 || data.DataWallsNorth[i + 15] != 255 || col > 14 || data.DataWallsNorth[i + 16] != 255;

            // A value of 255 means no wall. Otherwise a value of 0 picks the first variant and any
            // other value adds 64 to the atlas column.
            if (wallN != 255)
            {
                if (wallW != 255)
                {
                    // The column is a bit sum across the top atlas row. For example, wallN = 0,
                    // wallW = 3, ndNe false and ndNw true gives 16 + 0 + 0 + 128 = 144, which is
                    // source x 144..160.
                    int type = (ndNe ? 0 : 16) + (ndNw ? 0 : 32) + (wallN == 0 ? 0 : 64) + (wallW == 0 ? 0 : 128);
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(type, 0f, type + 16, 16f));
                }
                else
                {
                    int type = (ndN ? 0 : 16) + (ndNe ? 0 : 32) + (wallN == 0 ? 0 : 64);
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(type, 16f, type + 16, 32f));
                }
            }
            else if (wallW != 255)
            {
                int type = (ndN ? 0 : 16) + (ndNw ? 0 : 32) + (wallW == 0 ? 0 : 64);
                // West-only wall tiles occupy the right half of the second atlas row, starting at
                // x 128.
                batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(128 + type, 16f, 128 + type + 16, 32f));
            }
            else if (ndN && col != 0 && row != 0)
            {
                batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(128f, 48f, 144f, 64f));
            }

            // Floors 15 and 16 get a second tile after the walls, so it is drawn over them.
            switch (floor)
            {
                case 15:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(112f, 48f, 128f, 64f));
                    break;
                case 16:
                    batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(96f, 48f, 112f, 64f));
                    break;
            }

            if (data.DataOverlays[i] != 0)
            {
                switch (data.DataOverlays[i])
                {
                    case 1:
                        batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(144f, 48f, 160f, 64f));
                        break;
                    case 2:
                        batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(160f, 48f, 176f, 64f));
                        break;
                }
            }
        }

        // The grid arrays hold only north and west edges. The south edge of row 15 and the east
        // edge of column 15 come from the 16-entry South and East arrays and are drawn just past
        // the last cell, 112 pixels in.
        for (int col = 0; col < 16; col++)
        {
            byte wallS = data.DataWallsSouth[col];
            if (wallS != 255)
            {
                Vector3 blockPosition = new(7 * col + position.X, 7 * 16 + position.Y, 0f);

                int type = wallS == 0 ? 0 : 64;

                batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(type, 16f, type + 16, 32f));
            }

            byte wallE = data.DataWallsEast[col];
            if (wallE != 255)
            {
                Vector3 blockPosition = new(7 * 16 + position.X, 7 * col + position.Y, 0f);

                int type = wallE == 0 ? 0 : 64;

                batch.DrawUI(_TextureHi, blockPosition, area, new Vector4(128 + type, 16f, 128 + type + 16, 32f));
            }
        }

        if (data.DrawPlayers)
        {
            Serial partyLeaderSerial = CoreBusServices.Get<ClientState>(optional: false)?.PartyLeaderSerial ?? Serial.MinusOne;

            // Every client on the map except the party leader gets the same marker.
            foreach (SerialWithPosition entry in _Dungeon.ClientsOnMap)
            {
                if (entry.Serial != partyLeaderSerial)
                {
                    batch.DrawUI(_TextureHi, new Vector3(position.X + entry.Position.X * 7, position.Y + entry.Position.Y * 7, 0f), area, new Vector4(176, 48, 192, 64));
                }
            }

            Vector3 playerPositionVector = new(position.X + data.MyX * 7, position.Y + data.MyY * 7, 0f);

            // The own marker's atlas column follows the facing. For example, facing 2 selects x
            // 32..48 in the bottom row.
            batch.DrawUI(_TextureHi, playerPositionVector, area, new Vector4(data.MyFacing * 16, 48, data.MyFacing * 16 + 16, 64));
        }
    }

    private void Draw_LoDef([NotNull] IUIDisplayBatch batch, Point position, [NotNull] AutomapData data)
    {
        Point area = new(117, 90);

        // The background and border are 117×90, larger than the control, and the grid is offset by
        // 10 and 8 inside them.
        DrawRectFilled(batch, new Rectangle(0, 0, area.X, area.Y), Colors.BarbarianBrownDark);
        DrawRect(batch, new Rectangle(-1, -1, (area.X + 2), (area.Y + 2)), Colors.SkillSheetBrownDarker);

        if (data == null)
        {
            return;
        }

        position.X += 10;
        position.Y += 8;

        Vector2 size = new(6f, 5f);
        Vector2 wallNorthSize = new(7f, 1f);
        Vector2 wallWestSize = new(1f, 6f);

        // Cells are visited from 255 down to 0, so lower-numbered cells are drawn last and sit on
        // top where tiles meet.
        for (int i = 255; i >= 0; i--)
        {
            int x = i % 16 * 6 + position.X;
            int y = i / 16 * 5 + position.Y;

            Vector3 bgPos = new(x, y, 0f);
            byte floor = data.DataFloors[i];
            if (floor != 255)
            {
                switch (floor)
                {
                    case 0:
                    // Every floor value other than 255, 12, 13 and 14 uses the plain tile,
                    // including 15 and 16.
                    default:
                    {
                        Vector4 bgSource = new(6f, 0f, 12f, 5f);
                        batch.DrawUI(_TextureLo, bgPos, size, bgSource);
                        break;
                    }
                    case 12:
                    {
                        Vector4 bgSource = new(12f, 0f, 18f, 5f);
                        batch.DrawUI(_TextureLo, bgPos, size, bgSource);
                        break;
                    }
                    case 13:
                    {
                        Vector4 bgSource = new(18f, 0f, 24f, 5f);
                        batch.DrawUI(_TextureLo, bgPos, size, bgSource);
                        break;
                    }
                    case 14:
                    {
                        Vector4 bgSource = new(24f, 0f, 30f, 5f);
                        batch.DrawUI(_TextureLo, bgPos, size, bgSource);
                        break;
                    }
                }
            }

            byte wNorth = data.DataWallsNorth[i];
            if (wNorth != 255)
            {
                // The wall value picks the source column in steps of 8, with a strip 7 pixels wide
                // and 1 high. For example, wNorth = 1 reads x 8..15 of row 20.
                Vector4 sourceNorth = new(wNorth * 8, 20f, wNorth * 8 + 7, 21f);
                batch.DrawUI(_TextureLo, bgPos, wallNorthSize, sourceNorth);
            }

            byte wWest = data.DataWallsWest[i];
            if (wWest != 255)
            {
                // West walls are 1-pixel-wide strips starting at x 24, two pixels apart per wall
                // value. For example, wWest = 2 reads x 28..29.
                Vector4 sourceWest = new(24 + wWest * 2, 20f, 25 + wWest * 2, 26f);
                batch.DrawUI(_TextureLo, bgPos, wallWestSize, sourceWest);
            }

            if (data.DataFloors[i] == 16)
            {
                Vector4 source16 = new(6f, 5f, 12f, 10f);
                batch.DrawUI(_TextureLo, bgPos, size, source16);
            }

            if (data.DataOverlays[i] != 0)
            {
                switch (data.DataOverlays[i])
                {
                    case 1:
                    {
                        Vector4 source2 = new(12f, 5f, 18f, 10f);
                        batch.DrawUI(_TextureLo, bgPos, size, source2);
                        break;
                    }
                    case 2:
                    {
                        Vector4 source3 = new(18f, 5f, 24f, 10f);
                        batch.DrawUI(_TextureLo, bgPos, size, source3);
                        break;
                    }
                }
            }
        }

        for (int i = 0; i < 16; i++)
        {
            byte w = data.DataWallsSouth[i];
            if (w != 255)
            {
                // The south and east edges sit just past the grid, at 16×5 = 80 pixels down and
                // 16×6 = 96 pixels across.
                int x = i * 6 + position.X;
                int y = 80 + position.Y;

                Vector3 bPos = new(x, y, 0f);
                Vector4 source = new(w * 8, 20f, w * 8 + 7, 21f);
                batch.DrawUI(_TextureLo, bPos, wallNorthSize, source);
            }
        }

        for (int j = 0; j < 16; j++)
        {
            byte w = data.DataWallsEast[j];
            if (w != 255)
            {
                int x = 96 + position.X;
                int y = j * 5 + position.Y;

                Vector3 bPos = new(x, y, 0f);
                Vector4 source = new(24 + w * 2, 20f, 25 + w * 2, 26f);
                batch.DrawUI(_TextureLo, bPos, wallWestSize, source);
            }
        }

        if (data.DrawPlayers)
        {
            ClientState world = CoreBusServices.Get<ClientState>(optional: true);

            foreach (SerialWithPosition entry in _Dungeon.ClientsOnMap)
            {
                // At the party leader's position, the figure drawn is PartyMembers[1], and only
                // while in a party. Otherwise nothing is drawn there.
                if (entry.Serial == world.PartyLeaderSerial)
                {
                    if (CoreBusServices.Get<ClientState>(optional: true).IsInParty)
                    {
                        Serial p = CoreBusServices.Get<ClientState>(optional: true).PartyMembers[1];
                        DrawPlayerFigure(batch, position, size, world, p, entry.Position);
                    }
                }
                else
                {
                    DrawPlayerFigure(batch, position, size, world, entry.Serial, entry.Position);
                }
            }

            // The own marker's column follows the facing in steps of 6. For example, facing 3
            // reads x 18..24 of row 10.
            Vector4 myArea = new(data.MyFacing * 6, 10f, data.MyFacing * 6 + 6, 15f);
            Vector3 myPos = new(position.X + data.MyX * 6, position.Y + data.MyY * 5, 0f);
            batch.DrawUI(_TextureLo, myPos, size, myArea);
        }
    }

    private void DrawPlayerFigure(IUIDisplayBatch batch, Point position, Vector2 area, ClientState world, Serial serial, MapPoint mapPoint)
    {
        // Serials that do not resolve to a YsPlayer draw nothing.
        if (world.GetPlayer(serial) is not YsPlayer op)
        {
            return;
        }

        // The player's class, as a byte, picks the figure's atlas column. For example, class 3
        // reads x 18..24 of row 15.
        int c = (byte)op.Class;

        Vector3 posVector = new(mapPoint.X * 6 + position.X, mapPoint.Y * 5 + position.Y, 0f);
        Vector4 sourceCol = new(c * 6, 15f, c * 6 + 6, 20f);
        batch.DrawUI(_TextureLo, posVector, area, sourceCol);
    }
}
