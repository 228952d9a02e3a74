/*
 * Builds an outgoing message whose only payload is the given Serial, written as an int.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Gallery
{
    internal class CmsgVendorContainerReq : SendPacket
    {
        internal CmsgVendorContainerReq(Serial serial) : base(134)
        {
            _Stream.Write((int)serial);
        }
    }
}
