/*
 * Parses one automap data block. It reads an int index, then the compressed length, then the
 * uncompressed length, then the compressed bytes, which are kept as they are in Data.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonAutomapData : RecvPacket
    {
        internal readonly int Index;
        internal readonly int UncompressedLength;
        internal readonly byte[] Data;

        internal SmsgDungeonAutomapData(PacketReader reader)
        {
            Index = reader.ReadInt();
            // The compressed length only sizes the byte read below and is not stored.
            int compLength = reader.Read7BitInt();
            UncompressedLength = reader.Read7BitInt();
            Data = reader.ReadBytes(compLength);
        }
    }
}
