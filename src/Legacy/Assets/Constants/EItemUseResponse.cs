/*
 * Results of using an item: 0 is success and the others are failure reasons.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EItemUseResponse
	{
		Success = 0,
		FailPlayerDead = 1,
		FailUnknownError = 2,
		FailWrongClass = 3,
		FailCharLvl = 4
	}
}
