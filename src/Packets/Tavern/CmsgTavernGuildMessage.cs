/*
 * Builds guild requests that all pass 146 to the base constructor. The private constructor writes
 * an EGuildMsgType byte, and each static factory appends the fields for that type. Member actions
 * send a Serial as an int and join requests send a guild ID as an int. Manage messages add a
 * second byte naming the sub-action before their fields.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Tavern
{
    internal class CmsgTavernGuildMessage : SendPacket
    {
        /// <summary>
        /// The name, initials and description are written in that order with WriteAsciiPrefix.
        /// </summary>
        internal static CmsgTavernGuildMessage CreateNewGuild(string name, string initials, string description)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Create_Request);
            packet._Stream.WriteAsciiPrefix(name);
            packet._Stream.WriteAsciiPrefix(initials);
            packet._Stream.WriteAsciiPrefix(description);
            return packet;
        }

        /// <summary>
        /// Carries a single bool after the type byte.
        /// </summary>
        internal static CmsgTavernGuildMessage CensusRequest(bool showInactiveGuilds)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Census_Request);
            packet._Stream.Write(showInactiveGuilds);
            return packet;
        }

        internal static CmsgTavernGuildMessage UpdateInfo(string description, string motd)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_GuildDataUpdate);
            packet._Stream.WriteAsciiPrefix(description);
            packet._Stream.WriteAsciiPrefix(motd);
            return packet;
        }

        /// <summary>
        /// Leaving carries only the type byte.
        /// </summary>
        internal static CmsgTavernGuildMessage Leave()
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Quit);
            return packet;
        }

        /// <summary>
        /// Promote, demote and kick share this layout: the type byte, then the member's Serial as
        /// an int.
        /// </summary>
        internal static CmsgTavernGuildMessage PromoteMember(Serial memberSerial)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Promote);
            packet._Stream.Write((int)memberSerial);
            return packet;
        }

        internal static CmsgTavernGuildMessage DemoteMember(Serial memberSerial)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Demote);
            packet._Stream.Write((int)memberSerial);
            return packet;
        }

        internal static CmsgTavernGuildMessage KickMember(Serial memberSerial)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Kick);
            packet._Stream.Write((int)memberSerial);
            return packet;
        }

        /// <summary>
        /// The guild ID goes out as a plain int, not as a 7-bit int like the IDs in ManageRank.
        /// </summary>
        internal static CmsgTavernGuildMessage RequestToJoin(int guildID)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_RequestJoin);
            packet._Stream.Write(guildID);
            return packet;
        }

        /// <summary>
        /// Cancelling sends the same type as RequestToJoin, with 0 in place of a guild ID; only
        /// that value tells the two apart on the wire.
        /// </summary>
        internal static CmsgTavernGuildMessage CancelRequestToJoin()
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_RequestJoin);
            packet._Stream.Write(0);
            return packet;
        }

        /// <summary>
        /// Approve and deny take the requester's serial as a raw int rather than as a Serial, and
        /// write it as an int.
        /// </summary>
        internal static CmsgTavernGuildMessage ApproveRequestToJoin(int serial)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_ApproveRequest);
            packet._Stream.Write(serial);
            return packet;
        }

        internal static CmsgTavernGuildMessage DenyRequestToJoin(int serial)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_DenyRequest);
            packet._Stream.Write(serial);
            return packet;
        }

        /// <summary>
        /// Manage messages add a sub-type byte after the main type; this one follows it with the
        /// bool setting.
        /// </summary>
        internal static CmsgTavernGuildMessage SetRequestsAllowed(bool requestsAllowed)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Manage);
            packet._Stream.Write((byte)EGuildManageMsgType.AllowRequestToJoin);
            packet._Stream.Write(requestsAllowed);
            return packet;
        }

        /// <summary>
        /// The rank ID and permissions are 7-bit ints, with the title between them. Permissions are
        /// cast to int first, so combined flags go out as one value.
        /// </summary>
        internal static CmsgTavernGuildMessage ManageRank(int rankID, string title, EGuildPermission permissions)
        {
            var packet = new CmsgTavernGuildMessage(EGuildMsgType.Cmsg_Action_Manage);
            packet._Stream.Write((byte)EGuildManageMsgType.ManageRank);
            packet._Stream.Write7BitInt(rankID);
            packet._Stream.WriteAsciiPrefix(title);
            packet._Stream.Write7BitInt((int)permissions);
            return packet;
        }

        /// <summary>
        /// The constructor is private so that each message starts with its type byte, written
        /// before any factory appends fields.
        /// </summary>
        private CmsgTavernGuildMessage(EGuildMsgType msgType) : base(146)
        {
            _Stream.Write((byte)msgType);
        }
    }
}
