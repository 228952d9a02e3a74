/*
 * Keeps the reader and parses map diffs lazily on request.
 */
using System.Collections.Generic;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Maps.Yserbius;
using BELRIRA.Core;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonMapDiff : RecvPacket
    {
        private readonly PacketReader _Reader;

        internal SmsgDungeonMapDiff(PacketReader reader)
        {
            _Reader = reader;
        }

        /// <summary>
        /// This is an iterator, so the ushort count and the MapDiff entries are read only while
        /// enumeration runs. It must be enumerated once, before the reader is used for anything
        /// else. A second enumeration would read its count from wherever the reader then sits.
        /// </summary>
        internal IEnumerable<MapDiff> ReadDiffList()
        {
            ushort count = _Reader.ReadUShort();
            for (int i = 0; i < count; ++i)
                yield return new MapDiff(_Reader);
        }
    }
}
