/*
 * Stat modifier kinds an item can carry, implicitly numbered from Null = 0, so HpInc is 1 and
 * ResistDebuff is 20. The values come from position, so inserting a member shifts every later
 * number. Add new members at the end to keep existing numbers.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EItemMods
	{
		/// <summary>
		/// Null = 0 is what a default-initialized field holds.
		/// </summary>
		Null = 0,

		HpInc,      // Flat (long): gain per item "+HP increased"
		ManaInc,    // Flat (long): gain per item "+Mana increased"

		MArmor,     // Flat (long): gain per item "Magic Resistance"
		PArmor,     // Flat (long): gain per item "Phys Resistance"

		HPRegen,    // Flat (long): gain per item "HP Regen"
		MdmgRed,    // Flat (long): gain per item "Magic dmg mitigated"
		PDmgRed,    // Flat (long): gain per item "Phys dmg mitigated"
		MagicFind,  // Flat (long): gain per item "Magic find"

		PDmgVsBeast,    // Flat (long): gain per item "Phys dmg vs beasts"
		PDmgVsUndead,   // Flat (long): gain per item "Phys dmg vs undead"

		/// <summary>
		/// PDmg is 11, PDmgMin 12 and PDmgMax 13.
		/// </summary>
		PDmg,
		PDmgMin,
		PDmgMax,

		MagicalDmg, // Flat (long): gain per item "Magic Dmg"
		Heal,

		ManaPerKill, // Flat (long): gain per item "Mana Per Kill"
		ManaRegen, // Flat (long): gain per item "Mana Regen"

		ThreatDec,
		ThreatInc,

		ResistDebuff, // Flat (long): gain per item "Resist debuffing"
	}
}
