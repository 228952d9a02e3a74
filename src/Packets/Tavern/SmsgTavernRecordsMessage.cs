/*
 * Keeps the PacketReader itself rather than parsing, leaving the records message payload for later
 * code.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Tavern
{
    internal class SmsgTavernRecordsMessage : RecvPacket
    {
        internal readonly PacketReader Reader;

        internal SmsgTavernRecordsMessage(PacketReader reader)
        {
            Reader = reader;
        }
    }
}
