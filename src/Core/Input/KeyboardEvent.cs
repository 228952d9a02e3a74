/*
 * Kinds of keyboard event: key down, key up and a press.
 */
namespace BELRIRA.Core.Input
{
	public enum KeyboardEvent
	{
		Down,
		Up,
		Press
	}
}
