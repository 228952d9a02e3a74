/*
 * Keeps the PacketReader itself rather than parsing, leaving the board message payload for later
 * code.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Tavern
{
    internal class SmsgTavernBoardMessage : RecvPacket
    {
        internal readonly PacketReader Reader;

        internal SmsgTavernBoardMessage(PacketReader reader)
        {
            Reader = reader;
        }
    }
}
