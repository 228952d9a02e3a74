/*
 * Dungeon status byte: 0 Ready, 1 blocked while loot is open, 255 client-side no value.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EDungeonStatus : byte
	{
		Ready = 0,
		BlockedLootWindowOpen = 1,
		ClientOnly_NoValue = 255
	}
}
