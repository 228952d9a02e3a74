/*
 * Parses two 7-bit encoded ints in order: first the next bank expansion cost, then the gold
 * amount.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Gallery
{
    internal class SmsgBankExpandRequest : RecvPacket
    {
        internal readonly int NextBankExpandCost;
        internal readonly int Gold;

        internal SmsgBankExpandRequest(PacketReader reader)
        {
            NextBankExpandCost = reader.Read7BitInt();
            Gold = reader.Read7BitInt();
        }
    }
}
