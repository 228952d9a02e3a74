/*
 * Parses a message that carries no payload; the constructor reads nothing from reader.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgLogoutToGalleryAck : RecvPacket
    {
        internal SmsgLogoutToGalleryAck(PacketReader reader) { }
    }
}
