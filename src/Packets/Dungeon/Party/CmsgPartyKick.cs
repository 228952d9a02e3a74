/*
 * Outgoing packet 325 whose only body is one serial, written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class CmsgPartyKick : SendPacket
    {
        internal CmsgPartyKick(Serial serial)
            : base(325)
        {
            _Stream.Write((int)serial);
        }
    }
}
