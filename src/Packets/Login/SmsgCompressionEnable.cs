/*
 * Parses a message that carries no payload; the constructor reads nothing.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgCompressionEnable : RecvPacket
    {
        internal SmsgCompressionEnable(PacketReader reader) { }
    }
}
