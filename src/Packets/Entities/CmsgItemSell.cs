/*
 * Outgoing packet 132 whose only body is the item serial, written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    public class CmsgItemSell : SendPacket
    {
        internal CmsgItemSell(Serial itemSerial)
            : base(132)
        {
            _Stream.Write((int)itemSerial);
        }
    }
}
