/*
 * Hit outcomes in battle, implicitly numbered from Miss = 0 to Glancing = 4.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EBattleHitType : int
	{
		Miss,
		Parry,
		Hit,
		Critical,
		Glancing
	}
}
