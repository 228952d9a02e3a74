/*
 * Account action kinds: 1 and 2 for notes and warnings, 100 and up for mute and ban.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EAccountAction
	{
		None = 0,
		Note = 1,
		Warn = 2,
		Mute = 100,
		Ban = 101,
	}
}
