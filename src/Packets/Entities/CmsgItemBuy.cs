/*
 * Outgoing packet 130: the vendor serial, then the item serial, both written as ints.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    public class CmsgItemBuy : SendPacket
    {
        internal CmsgItemBuy(Serial vendorSerial, Serial itemSerial)
            : base(130)
        {
            _Stream.Write((int)vendorSerial);
            _Stream.Write((int)itemSerial);
        }
    }
}
