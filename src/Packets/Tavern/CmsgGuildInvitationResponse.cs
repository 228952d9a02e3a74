/*
 * Builds an outgoing message with the approve flag as a bool, followed by the guild ID as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Tavern
{
    internal class CmsgGuildInvitationResponse : SendPacket
    {
        internal CmsgGuildInvitationResponse(bool approve, int guildID) : base(149)
        {
            _Stream.Write(approve);
            _Stream.Write(guildID);
        }
    }
}
