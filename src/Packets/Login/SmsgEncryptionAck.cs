/*
 * Keeps the PacketReader itself instead of parsing fields, leaving the payload for later code to
 * read.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgEncryptionAck : RecvPacket
    {
        internal readonly PacketReader Reader;

        internal SmsgEncryptionAck(PacketReader reader)
        {
            Reader = reader;
        }
    }
}
