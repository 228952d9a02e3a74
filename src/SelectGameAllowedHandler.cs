/*
 * Callback shape with no arguments, raised when game selection is allowed.
 */
namespace BELRIRA
{
	internal delegate void SelectGameAllowedHandler();
}
