/*
 * Builds an outgoing message whose only payload is the version, written as a long.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Login
{
    public class CmsgVersion : SendPacket
    {
        internal CmsgVersion(long version) : base(0)
        {
            _Stream.Write(version);
        }
    }
}
