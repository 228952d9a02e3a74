/*
 * Builds an outgoing message whose only payload is the approve choice, written as one bool.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgChallengeResponse : SendPacket
    {
        internal CmsgChallengeResponse(bool approve) : base(279)
        {
            _Stream.Write(approve);
        }
    }
}
