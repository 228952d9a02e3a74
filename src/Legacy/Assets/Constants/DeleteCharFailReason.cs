/*
 * Short codes for why deleting a character failed, sent by the server.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Reasons for failed char deletion
	/// </summary>
	internal enum DeleteCharFailReason : short
	{
		DoesNotExist = 0,
		OnlyGuildLeader = 1
	}
}
