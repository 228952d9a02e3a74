/*
 * The keyboard and mouse as the modes and views see them: the events of the current frame, each
 * taken at most once. HandleKeyboardEvent and HandleMouseEvent answer true for the first matching
 * event not yet handled and mark it handled, so two callers never act on one press. A keyboard
 * event matches on its type, key and exactly the modifiers asked for. checkChatModal asks for the
 * chat check: while an editable control (the chat entry) holds the keyboard focus, a plain key
 * types into it, so the key counts only with Alt held. IsKeyDown and IsShiftDown read the held state.
 */
using Microsoft.Xna.Framework.Input;

namespace BELRIRA.Core.Input
{
	internal interface IInput
	{
		bool IsShiftDown { get; }
		double SecondsSinceWindowWasLastActive { get; }

		bool IsKeyDown(Keys key);
		bool HandleKeyboardEvent(KeyboardEvent type, Keys key, bool shift = false, bool alt = false, bool control = false, bool checkChatModal = false);
		bool HandleMouseEvent(MouseEvent type, MouseButton button);
	}
}
