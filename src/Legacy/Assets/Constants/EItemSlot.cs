/*
 * Indexes into a character's flat slot array of Count = 35 entries. The ranges are equipment 0 to
 * 5, special slots 6 to 9, two inventory sheets of ten slots each (10 to 19 and 20 to 29), and
 * loot sheets 30 to 34. Start and Final markers are inclusive and share values with real slots,
 * e.g. Trade with InventoryStart and LootSheetFirst with InventoryCount. So InventoryStart through
 * InventoryFinal also covers Trade, PickedUp, Bank and Unused9, not just the sheets.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EItemSlot
	{
		/// <summary>
		/// Indicates NO slot or an invalid slot
		/// </summary>
		Invalid = -1,

		/// <summary>
		/// Indicates the index for beginning of the equipment slot list
		/// </summary>
		EquipmentStart = 0,

		/// <summary>
		/// Head shares 0 with EquipmentStart, so looping EquipmentStart through EquipmentFinal
		/// inclusive visits the six slots Head to Trinket1.
		/// </summary>
		Head = 0,
		Chest = 1,
		MainHand = 2,
		OffHand = 3,
		Trinket0 = 4,
		Trinket1 = 5,

		/// <summary>
		/// Indicates the index for end of the equipment slot list
		/// </summary>
		EquipmentFinal = 5,

		/// <summary>
		/// Indicates the index for beginning of the inventory slot list
		/// </summary>
		InventoryStart = 6,

		/// <summary>
		/// When appraising items, or using the trade anteroom, items are placed in this slot
		/// </summary>
		Trade = 6,

		/// <summary>
		/// PickedUp (7) lies between Trade and Bank, inside the InventoryStart to InventoryFinal
		/// range.
		/// </summary>
		PickedUp = 7,

		/// <summary>
		/// Player can open the bank, and place items here
		/// </summary>
		Bank = 8,

		Unused9 = 9, // originally trade was here

		/// <summary>
		/// Location of the first inventory slot
		/// </summary>
		InventorySheet0 = 10,

		/// <summary>
		/// Location of the second inventory slot
		/// </summary>
		InventorySheet1 = 20,

		/// <summary>
		/// Indicates the index for end of the inventory slot list
		/// </summary>
		InventoryFinal = 29,

		/// <summary>
		/// Indicates the total number of possible inventory spots
		/// </summary>
		InventoryCount = 30,

		/// <summary>
		/// Indicates the index for the starting position of the loot sheets
		/// </summary>
		LootSheetFirst = 30,

		/// <summary>
		/// Indicates the index for the end of the loot sheet contiguous region
		/// </summary>
		LootSheetLast = 34,

		/// <summary>
		/// Indicates the index of the last slot accessible when in dungeons
		/// </summary>
		AccessibleInDungeonFinal = 34,

		/// <summary>
		/// Indicates the index for the total number of possible slots in the player's inventory
		/// </summary>
		Count = 35
	}
}
