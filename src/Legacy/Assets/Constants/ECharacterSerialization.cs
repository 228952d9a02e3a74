/*
 * Bit flags choosing which parts of a character are written out, plus named combinations for each
 * destination. A combination is the OR of its parts, so its value is the sum of their bits.
 */
using System;

namespace BELRIRA.Legacy.Assets.Constants
{
	[Flags]
	public enum ECharacterSerialization
	{
		None = 0,
		Portrait = 1,
		StatePublic = 2,
		StatePrivate = 4,
		Skills = 8,
		Items = 16,
		Buffs = 32,
		GameStatePublic = 64,
		GameStatePrivate = 128,

		ServerOnly = 256, // client underestands this means don't send

		/* Client Underestands these */
		ToTavern = Portrait | GameStatePublic,
		/// <summary>
		/// ToMap = 1 + 2 + 32 + 64 = 99, so private state, skills and items stay out.
		/// </summary>
		ToMap = Portrait | StatePublic | Buffs | GameStatePublic,
		InBattle = StatePublic | Items | Buffs,
		/// <summary>
		/// ToPlayer sets every bit below ServerOnly, 255 in total.
		/// </summary>
		ToPlayer = Portrait | StatePublic | StatePrivate | Skills | Items | Buffs | GameStatePublic | GameStatePrivate,
		/// <summary>
		/// ToSaveFile = 287: it leaves out Buffs and both GameState bits but includes ServerOnly.
		/// </summary>
		ToSaveFile = Portrait | StatePublic | StatePrivate | Skills | Items | ServerOnly
	}
}
