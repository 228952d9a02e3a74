/*
 * Parses a file name and then two uints, CRC32 followed by CRC32B. CmsgAgreementAck writes the
 * same three fields back in the same layout.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgAgreementReq : RecvPacket
    {
        internal readonly string Filename;
        internal readonly uint CRC32;
        internal readonly uint CRC32B;

        internal SmsgAgreementReq(PacketReader reader)
        {
            Filename = reader.ReadAsciiPrefix();
            CRC32 = reader.ReadUInt();
            CRC32B = reader.ReadUInt();
        }
    }
}
