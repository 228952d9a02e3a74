/*
 * Message ids for guild traffic: Cmsg ids go to the server and Smsg ids come back. Setup and data
 * exchange sit at 0x00 to 0x07, member actions at 0x10 to 0x17, and Smsg_Cancel at 0x7F. The gaps
 * are unassigned, so a new id must not reuse a taken value.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Guild server packet IDs
	/// </summary>
	internal enum EGuildMsgType
	{
		/* client request */
		Cmsg_Create_Request = 0x00,

		/* server response */
		Smsg_Create_Response = 0x01, // success or fail
		Smsg_GuildData = 0x02, // new guild data after create or guild request data after join ack
		Smsg_GuildDataUpdate = 0x03, // when an action updates the guild data, send the update

		/* for changelogs */
		Cmsg_Census_Request = 0x04, // client requests all players to track for census
		Smsg_Census_Request_Response = 0x05, // client dispatcher handles this

		/* client request */
		Cmsg_GuildDataUpdate = 0x06, // guild info changed (lockdown/whatever)

		/* server response */
		Smsg_GuildRequestsList = 0x07,

		/* client request all relatively the same */
		Cmsg_Action_Promote = 0x10,
		/// <summary>
		/// The action ids run consecutively from 0x10, so an id minus Cmsg_Action_Promote gives its
		/// place, e.g. Kick is 2.
		/// </summary>
		Cmsg_Action_Demote = 0x11,
		Cmsg_Action_Kick = 0x12,
		Cmsg_Action_Quit = 0x13,
		Cmsg_Action_Manage = 0x14,
		Cmsg_Action_RequestJoin = 0x15, // user initiated
		Cmsg_Action_ApproveRequest = 0x16,
		Cmsg_Action_DenyRequest = 0x17,

		/* server response - generic message */
		Smsg_Cancel = 0x7F
	}
}
