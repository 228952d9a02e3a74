/*
 * Parses an invitation: the guild ID as an int, then the inviting player's name, then the guild
 * name. This wire order differs from the order the fields are declared in.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Tavern
{
    public class SmsgGuildInvitation : RecvPacket
    {
        internal readonly int GuildID;
        internal readonly string GuildName;
        internal readonly string InvitingPlayerName;

        internal SmsgGuildInvitation(PacketReader reader)
        {
            GuildID = reader.ReadInt();
            InvitingPlayerName = reader.ReadAsciiPrefix();
            GuildName = reader.ReadAsciiPrefix();
        }
    }
}
