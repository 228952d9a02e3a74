/*
 * One bit per character class, bit n for ECharacterClass value n (Barbarian 1 up to Wizard 32),
 * as an item's class byte (the "Guilds" column of the item data) holds them.
 */
using System;

namespace BELRIRA.Legacy.Assets.Constants
{
	[Flags]
	internal enum EFlags
	{
		Barbarian = 0x01,
		Knight = 0x02,
		Ranger = 0x04,
		Thief = 0x08,
		Cleric = 0x10,
		Wizard = 0x20
	}
}
