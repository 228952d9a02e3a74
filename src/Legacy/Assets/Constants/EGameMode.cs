/*
 * Where the player is; 0xFE and 255 are extra codes set apart from the location range 0x00 to
 * 0x04.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EGameMode
	{
		NotInWorld = 0x00,
		InStreet = 0x01,
		InKeep = 0x02,
		InTavern = 0x03,
		InDungeon = 0x04,

		ExitSign = 0xFE,
		InDungeonLower_ClientOnly = 255
	}
}
