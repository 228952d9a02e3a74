/*
 * Outgoing packet with id 385 and no body.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class CmsgBattleStateAck : SendPacket
    {
        internal CmsgBattleStateAck()
            : base(385)
        {
        }
    }
}
