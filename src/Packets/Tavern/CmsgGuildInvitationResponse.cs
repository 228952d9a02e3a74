using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Tavern
{
    internal class CmsgGuildInvitationResponse : SendPacket
    {
        internal CmsgGuildInvitationResponse(bool approve) : base(149)
        {
            _Stream.Write(approve);
        }
    }
}
