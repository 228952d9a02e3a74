/*
 * The action a combatant picked for the round; NoneSelected is 0 and TimedOut is 6.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EBattleActionType : int
	{
		NoneSelected,
		PhysicalAttack,
		UseSpell,
		UseSkill,
		UseItem,
		Flee,
		TimedOut,
	}
}
