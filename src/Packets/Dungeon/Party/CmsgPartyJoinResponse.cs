/*
 * Outgoing packet 322 whose body is a single bool carrying the approve answer.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class CmsgPartyJoinResponse : SendPacket
    {
        internal CmsgPartyJoinResponse(bool approve)
            : base(322)
        {
            _Stream.Write(approve);
        }
    }
}
