/*
 * Builds an outgoing message whose only payload is the isInstant flag, written as a short with the
 * value 1 or 0.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Login
{
    public class CmsgDisconnect : SendPacket
    {
        internal CmsgDisconnect(bool isInstant) : base(9)
        {
            _Stream.Write((short)(isInstant ? 1 : 0));
        }
    }
}
