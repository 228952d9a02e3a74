/*
 * Short result of a pickup or drop: success, failure or trashed.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EItemPickupResponse : short
	{
		Success = 0,
		Failure = 1,
		Trashed = 2
	}
}
