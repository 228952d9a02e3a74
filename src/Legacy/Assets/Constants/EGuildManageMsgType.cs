/*
 * What a guild manage request (EGuildMsgType.Cmsg_Action_Manage) changes, sent as the byte after the
 * message id: whether requests to join are allowed, or a rank's title and permissions.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EGuildManageMsgType : byte
	{
		AllowRequestToJoin = 0x00,
		ManageRank = 0x01
	}
}
