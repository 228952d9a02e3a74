/*
 * Guild lifecycle state: Pending = 0, Active = 1, Lockdown = 2.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// State of the guild for lock-down 
	/// </summary>
	internal enum EGuildState
	{
		Pending = 0,
		Active = 1,
		Lockdown = 2
	}
}
