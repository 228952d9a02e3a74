/*
 * Character races 0 to 7; Max equals Gremlin as the upper bound, and None is 255.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum ECharacterRace : byte
	{
		Human = 0,
		Orc = 1,
		Elf = 2,
		Troll = 3,
		Dwarf = 4,
		Gnome = 5,
		Halfling = 6,
		Gremlin = 7,
		Max = 7,
		None = 255
	}
}
