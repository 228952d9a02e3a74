/*
 * Outgoing packet 102 whose only body is one serial, written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    internal class CmsgItemContentsRequest : SendPacket
    {
        internal CmsgItemContentsRequest(Serial serial)
            : base(102)
        {
            _Stream.Write((int)serial);
        }
    }
}
