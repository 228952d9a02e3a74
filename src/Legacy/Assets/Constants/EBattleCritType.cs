/*
 * Critical wound kinds in battle; NoCrit = 0 means no critical wound.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EBattleCritType : int
	{
		NoCrit,
		DeepWound,
		SuckingWound,
		DevastatingWound,
		Maim,
	}
}
