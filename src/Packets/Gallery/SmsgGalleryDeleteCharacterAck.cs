/*
 * Reads a ushort, reinterprets it as short and casts it to DeleteCharFailReason, so 65535 on the
 * wire becomes -1.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Gallery
{
    public class SmsgGalleryDeleteCharacterAck : RecvPacket
    {
        internal readonly DeleteCharFailReason Reason;

        internal SmsgGalleryDeleteCharacterAck(PacketReader reader)
        {
            Reason = (DeleteCharFailReason)(short)reader.ReadUShort();
        }
    }
}
