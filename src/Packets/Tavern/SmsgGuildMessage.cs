/*
 * Keeps the PacketReader itself, leaving the guild message payload for later code to parse.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Tavern
{
    public class SmsgGuildMessage : RecvPacket
    {
        internal readonly PacketReader Reader;

        internal SmsgGuildMessage(PacketReader reader)
        {
            Reader = reader;
        }
    }
}
