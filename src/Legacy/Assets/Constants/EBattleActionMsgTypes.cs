/*
 * Kinds of battle action message, implicitly numbered 0 to 3 in declared order.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EBattleActionMsgTypes
	{
		All,
		Selective,
		Single,
		SelectiveTwo
	}
}
