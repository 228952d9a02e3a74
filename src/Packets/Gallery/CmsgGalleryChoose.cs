/*
 * Builds an outgoing message whose only payload is the chosen Serial, written as an int.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Gallery
{
    public class CmsgGalleryChoose : SendPacket
    {
        internal CmsgGalleryChoose(Serial serial) : base(70)
        {
            _Stream.Write((int)serial);
        }
    }
}
