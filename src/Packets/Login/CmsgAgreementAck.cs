/*
 * Builds an outgoing message with a name and two uints, in the same layout SmsgAgreementReq reads.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Login
{
    public class CmsgAgreementAck : SendPacket
    {
        internal CmsgAgreementAck(string name, uint crc32, uint crc32b) : base(13)
        {
            _Stream.WriteAsciiPrefix(name);

            _Stream.Write(crc32);
            _Stream.Write(crc32b);
        }
    }
}
