/*
 * Builds an outgoing message that adds no payload of its own.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Gallery
{
    public class CmsgGalleryList : SendPacket
    {
        internal CmsgGalleryList() : base(64) { }
    }
}
