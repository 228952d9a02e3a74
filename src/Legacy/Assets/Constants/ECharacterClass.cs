/*
 * Character classes 0 to 5; Max equals Wizard as the upper bound, and None is 255.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum ECharacterClass : byte
	{
		Barbarian = 0,
		Knight = 1,
		Ranger = 2,
		Thief = 3,
		Cleric = 4,
		Wizard = 5,
		Max = 5,
		None = 255
	}
}
