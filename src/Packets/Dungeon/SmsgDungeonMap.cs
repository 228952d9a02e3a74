/*
 * Reads the map index, width and height as 7-bit ints, then a 7-bit byte count and that many raw
 * geometry bytes. The reader is kept so a handler can read whatever follows.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Assets.Maps;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Maps;
using BELRIRA.Legacy.Maps.Yserbius;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonMap : RecvPacket
    {
        internal readonly int MapIndex;
        internal readonly int Width, Height;
        internal readonly byte[] CompressedMapGeometry;
        internal readonly IReader Reader;

        internal SmsgDungeonMap(PacketReader reader)
        {
            MapIndex = reader.Read7BitInt();
            Width = reader.Read7BitInt();
            Height = reader.Read7BitInt();
            // The count only sizes the geometry block. A count of 120 reads 120 bytes and leaves
            // the reader just past them.
            int count = reader.Read7BitInt();
            CompressedMapGeometry = reader.ReadBytes(count);
            Reader = reader;
        }
    }
}
