/*
 * Byte codes for what using an item does; None = 0 means no special effect.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Special effects an item can have when used
	/// </summary>
	internal enum EItemUseEffect : byte
	{
		None = 0,
		CastSpell = 1,
		UseSkill = 2,
		AsTemplate = 3,
		Identify = 4
	}
}
