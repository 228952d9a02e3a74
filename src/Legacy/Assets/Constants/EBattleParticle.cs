/*
 * Battle particle effect ids, starting at 1; 0 has no member here.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EBattleParticle : int
	{
		LegacyBloodSpatter = 1,
		LegacyMagicAttack = 2,
		LegacyMagicDefense = 3
	}
}
