/*
 * One bit per permission, ORed into a rank's mask. A permission is granted when its bit is set,
 * e.g. mask 0b1001 grants Invite and Manage but not Kick. All is 63, which covers every defined
 * bit.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// These permissions can be set by guild leader(s)
	/// "Guild Leaders" have all permissions
	/// </summary>
	internal enum EGuildPermission
	{
		/// <summary>
		/// None is zero, so HasFlag(None) is true for any mask; test a nonzero bit to check a
		/// right.
		/// </summary>
		None = 0b0,
		/// <summary>
		/// Can invite users to the guild
		/// </summary>
		Invite = 0b1,
		/// <summary>
		/// Can kick users from the guild
		/// </summary>
		Kick = 0b10,
		/// <summary>
		/// Can promote users to a higher rank. This permission determines the maximum rank a user can promote to
		/// </summary>
		Promote = 0b100,
		/// <summary>
		/// Can change guild's name, details, message of the day, URL, color
		/// </summary>
		Manage = 0b1000,
		/// <summary>
		/// Can make changes to guild ranks & perissions, including deleting ranks, & editing their permission
		/// </summary>
		SetInfo = 0b1_0000,
		/// <summary>
		/// Can approve guild member join requests
		/// </summary>
		ApproveRequests = 0b10_0000,
		/// <summary>
		/// Alias for all permission bits
		/// </summary>
		All = 0b11_1111,
	}
}
