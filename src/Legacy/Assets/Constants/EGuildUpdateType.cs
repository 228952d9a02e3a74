/*
 * Tags a guild update with the kind of change it carries. Values run 0 to 4, and Data is also 0,
 * the default value.
 */
using System.Linq;

namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Identifies the guild data update context
	/// </summary>
	internal enum EGuildUpdateType
	{
		Data = 0, // Initial guild data
		MemberAdd = 1, // New guild member
		MemberRemove = 2, // Member left/kicked from guild
		MemberOnlineStatus = 3, // Member logon status change
		MemberRank = 4 // Member rank promote/demote
	}
}
