/*
 * Builds an outgoing message holding a list of keyed, Deflate-compressed data blocks. Each AddData
 * call appends a true marker and one block, and End appends a false marker, so callers chain
 * AddData calls and finish with End.
 */
using System.Linq;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonAutomapData : SendPacket
    {
        internal CmsgDungeonAutomapData() : base(284) { }

        internal CmsgDungeonAutomapData AddData(int key, params byte[][] datas)
        {
            _Stream.Write(true);
            _Stream.Write(key);
            // A null or empty block list goes out as an uncompressed length of 0, with no
            // compressed length and no bytes after it.
            if (datas == null || datas.Length == 0)
            {
                _Stream.Write7BitInt(0);
                return this;
            }

            // All arrays are joined in order: arrays of 3 and 5 bytes give 8 bytes, and 8 is the
            // uncompressed length written.
            byte[] uncompressedData = datas.SelectMany(d => (d)).ToArray();
            byte[] compressedData;
            Deflate.Compress(uncompressedData, out compressedData, false);

            _Stream.Write7BitInt(uncompressedData.Length);
            _Stream.Write7BitInt(compressedData.Length);
            _Stream.Write(compressedData);

            return this;
        }

        internal CmsgDungeonAutomapData End()
        {
            _Stream.Write(false);
            return this;
        }
    }
}
