/*
 * Byte colour codes for battle floating text; value 5 is unassigned. The @ prefix has no effect on
 * the names.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EBattleTextColor : byte
	{
		Physical = 0x00,
		PhysicalCritical = 0x01,
		Magic = 0x02,
		MagicCritical = 0x03,
		Heal = 0x04,

		@StatusNeutral = 6,
		@StatusBeneficial = 7,
		@StatusHarmful = 8,
		@ManaRestore = 9
	}
}
