/*
 * Reads a ushort, reinterprets it as short and casts it to CreateCharResponse, so 65535 on the
 * wire becomes -1.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Gallery
{
    public class SmsgGalleryCreateCharacterAck : RecvPacket
    {
        internal readonly CreateCharResponse Reason;

        internal SmsgGalleryCreateCharacterAck(PacketReader reader)
        {
            Reason = (CreateCharResponse)(short)reader.ReadUShort();
        }
    }
}
