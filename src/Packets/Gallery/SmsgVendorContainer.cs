/*
 * Parses two Serials, each read from an int: the vendor first, then the selling container, in that
 * wire order.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Gallery
{
    internal class SmsgVendorContainer : RecvPacket
    {
        internal readonly Serial VendorSerial;
        internal readonly Serial SellingContainerSerial;

        internal SmsgVendorContainer(PacketReader reader)
        {
            VendorSerial = (Serial)reader.ReadInt();
            SellingContainerSerial = (Serial)reader.ReadInt();
        }
    }
}
