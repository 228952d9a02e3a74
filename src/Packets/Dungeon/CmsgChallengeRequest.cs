/*
 * Builds an outgoing message whose only payload is the given Serial, written as an int.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgChallengeRequest : SendPacket
    {
        internal CmsgChallengeRequest(Serial serial) : base(277)
        {
            _Stream.Write((int)serial);
        }
    }
}
