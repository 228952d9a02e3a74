/*
 * Pointer kinds shown to the user: standard, waiting, targeting or holding an item.
 */
namespace BELRIRA.Core.Constants
{
	public enum EPointerType
	{
		Standard = 0,
		Waiting = 1,
		Targetting = 2,
		HeldItem = 3
	}
}
