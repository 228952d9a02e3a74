/*
 * Builds an outgoing message whose only payload is the Serial to delete, written as an int.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Gallery
{
    public class CmsgGalleryDelete : SendPacket
    {
        internal CmsgGalleryDelete(Serial serial) : base(66)
        {
            _Stream.Write((int)serial);
        }
    }
}
