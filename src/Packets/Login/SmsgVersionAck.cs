/*
 * Parses an incoming message whose only payload is one bool, stored in VersionIsAcceptable.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgVersionAck : RecvPacket
    {
        internal readonly bool VersionIsAcceptable;

        internal SmsgVersionAck(PacketReader reader)
        {
            VersionIsAcceptable = reader.ReadBool();
        }
    }
}
