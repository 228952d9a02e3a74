/*
 * Outgoing packet with id 389 and no body.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class CmsgBattleRoundPlayed : SendPacket
    {
        internal CmsgBattleRoundPlayed()
            : base(389)
        {
        }
    }
}
