/*
 * A fixed table of the cells visible ahead of the viewer, listed from the farthest row (3 steps
 * forward, 2 to each side) to the nearest (0 forward, 1 to each side). Each entry pairs the cell's
 * forward and rightward offset with tile indices for its floor or facing wall and its left and
 * right walls. -1 marks a side with no wall tile.
 */
namespace BELRIRA.Legacy.Client.UI.Dungeon
{
    class UiDungeonPOVOffset
    {
        internal readonly short OffsetForward;
        internal readonly short OffsetRight;
        internal readonly short TileFacingWallAndFloor;
        internal readonly short TileLeftWall;
        internal readonly short TileRightWall;

        internal UiDungeonPOVOffset(short pForward, short pRight, short floor, short left, short right)
        {
            OffsetForward = pForward;
            OffsetRight = pRight; TileFacingWallAndFloor = floor; TileLeftWall = left; TileRightWall = right;
        }

        /// <summary>
        /// Sixteen entries; facing and floor indices run 0 to 15 in table order, and wall indices
        /// are only assigned to inner cells.
        /// </summary>
        internal static readonly UiDungeonPOVOffset[] ViewOffsets = new UiDungeonPOVOffset[]
        {
            new UiDungeonPOVOffset(3, -2, 0, -1, -1),
            new UiDungeonPOVOffset(3, -1, 1, 0,  -1),
            new UiDungeonPOVOffset(3, 0, 2, 1, 2),
            new UiDungeonPOVOffset(3, 1, 3, -1, 3),
            new UiDungeonPOVOffset(3, 2, 4, -1, -1),

            new UiDungeonPOVOffset(2, -2, 5, -1, -1),
            new UiDungeonPOVOffset(2, -1, 6, 4, -1),
            new UiDungeonPOVOffset(2, 0, 7, 5, 6),
            new UiDungeonPOVOffset(2, 1, 8, -1, 7),
            new UiDungeonPOVOffset(2, 2, 9, -1, -1),

            new UiDungeonPOVOffset(1, -1, 10, -1, -1),
            new UiDungeonPOVOffset(1, 0, 11, 8, 9),
            new UiDungeonPOVOffset(1, 1, 12, -1, -1),

            new UiDungeonPOVOffset(0, -1, 13, -1, -1),
            new UiDungeonPOVOffset(0, 0, 14, 10, 11),
            new UiDungeonPOVOffset(0, 1, 15, -1,-1),
        };
    }
}
