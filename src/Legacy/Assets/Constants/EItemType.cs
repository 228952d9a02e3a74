/*
 * Item categories. Equippable types lie from FirstEquipmentType to LastEquipmentType inclusive,
 * i.e. 1 to 9, so Consumable (11) and QuestItem (12) fall outside. FirstEquipmentType refers to
 * CloseMelee before it is declared, which C# enums allow.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EItemType
	{
		None = 0,

		/// <summary>
		/// Beginning of equippable items
		/// </summary>
		FirstEquipmentType = CloseMelee,

		/// <summary>
		/// This represents items one hand and close in use, example maces, and delicate dining use knives.
		/// 
		/// This is what a server game calls a "Weapon" Item Type
		/// </summary>
		CloseMelee = 1,

		/// <summary>
		/// This represents items one hand and far in use, example swords, axe polearms... You could pick & pole with it (smiles)
		/// </summary>
		FarMelee = 2,

		/// <summary>
		/// This represents items two hand and far in use, example swords, axe dual sword + biggest bow you can find!
		/// </summary>
		Ranged = 3,

		/// <summary>
		/// Values 4, 5 and 10 are unassigned; a numeric 1 to 9 range test would still count 4 and 5
		/// as equipment.
		/// </summary>
		Shield = 6,
		Helm = 7,
		Armor = 8,
		Trinket = 9,
		Consumable = 11,
		QuestItem = 12,

		/// <summary>
		/// End of equippable item types
		/// </summary>
		LastEquipmentType = Trinket,
	}
}
