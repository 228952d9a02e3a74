/*
 * Results of character creation sent as a short; 0 means success and the others are failures.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum CreateCharResponse : short
	{
		Success = 0,
		SlotOccuped = 1,
		BadData = 2,
		NameUniqueRequirement = 3,
		NameSameSlotRequirement = 4,
	}
}
