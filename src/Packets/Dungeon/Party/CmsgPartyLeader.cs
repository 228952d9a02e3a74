/*
 * Outgoing packet 324 whose only body is one serial, written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class CmsgPartyLeader : SendPacket
    {
        internal CmsgPartyLeader(Serial serial)
            : base(324)
        {
            _Stream.Write((int)serial);
        }
    }
}
