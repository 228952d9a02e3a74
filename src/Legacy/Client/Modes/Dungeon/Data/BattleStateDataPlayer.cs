/*
 * Carries one player's battle entry: its serial, a tile byte and a team byte, set once by the
 * constructor.
 */
using BELRIRA.Core;

namespace BELRIRA.Legacy.Client.Modes.Dungeon.Data
{
    public class BattleStateDataPlayer
    {
        internal Serial Serial;
        internal byte Tile;
        internal byte Team;

        internal BattleStateDataPlayer(Serial serial, byte tile, byte team)
        {
            Serial = serial;
            Tile = tile;
            Team = team;
        }
    }
}
