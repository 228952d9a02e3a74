/*
 * The IInput the kernel registers. Update runs once at the start of each frame with the keyboard and
 * mouse states the kernel polled, and turns the changes since the last frame into this frame's
 * events. A key
 * that goes down gives a Down event and a Press event (numpad digits pressed as digits); one of
 * Settings.KeysThatGenerateRepeatPressEvents held down gives a further Press after
 * PauseBeforeKeyPressRepeatSeconds and then every PauseBetweenKeyPressRepeatSeconds; a key let go
 * gives an Up event. Left, right and middle buttons give Down and Up events, the wheel a
 * WheelScroll. UserInterface hands the events to its controls; the modes and views take them with
 * HandleKeyboardEvent and HandleMouseEvent. The window counts as active in a frame where it has the
 * focus and the user gives it any input.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Core.UI;

namespace BELRIRA.Core.Input
{
	internal class InputManager : IInput
	{
		internal readonly List<InputEventKeyboard> KeyboardEvents = new List<InputEventKeyboard>();
		internal readonly List<InputEventMouse> MouseEvents = new List<InputEventMouse>();

		/// <summary>
		/// In window pixels.
		/// </summary>
		internal Point MousePosition { get; private set; }

		private KeyboardState _Keyboard;
		private Keys[] _KeysDown = new Keys[0];
		private MouseState _Mouse;
		private readonly Dictionary<Keys, double> _NextRepeat = new Dictionary<Keys, double>();
		private double _TotalSeconds;
		private double _LastActiveSeconds;

		public bool IsShiftDown => _Keyboard.IsKeyDown(Keys.LeftShift) || _Keyboard.IsKeyDown(Keys.RightShift);

		public double SecondsSinceWindowWasLastActive => _TotalSeconds - _LastActiveSeconds;

		public bool IsKeyDown(Keys key) => _Keyboard.IsKeyDown(key);

		internal void Update(double totalSeconds, bool isWindowActive, KeyboardState keyboard, MouseState mouse)
		{
			_TotalSeconds = totalSeconds;
			KeyboardEvents.Clear();
			MouseEvents.Clear();

			_Keyboard = keyboard;
			KeyModifiers modifiers = (IsShiftDown ? KeyModifiers.Shift : KeyModifiers.None)
				| (_Keyboard.IsKeyDown(Keys.LeftAlt) || _Keyboard.IsKeyDown(Keys.RightAlt) ? KeyModifiers.Alt : KeyModifiers.None)
				| (_Keyboard.IsKeyDown(Keys.LeftControl) || _Keyboard.IsKeyDown(Keys.RightControl) ? KeyModifiers.Control : KeyModifiers.None);

			Keys[] keysDown = _Keyboard.GetPressedKeys();
			foreach (Keys key in _KeysDown.Except(keysDown))
			{
				_NextRepeat.Remove(key);
				KeyboardEvents.Add(new InputEventKeyboard(KeyboardEvent.Up, key, modifiers));
			}
			foreach (Keys key in keysDown)
			{
				if (!_KeysDown.Contains(key))
				{
					var down = new InputEventKeyboard(KeyboardEvent.Down, key, modifiers);
					KeyboardEvents.Add(down);
					KeyboardEvents.Add(new InputEventKeyboard(KeyboardEvent.Press, down));
					if (Settings.KeysThatGenerateRepeatPressEvents.Contains(key))
						_NextRepeat[key] = totalSeconds + Settings.PauseBeforeKeyPressRepeatSeconds;
				}
				else if (_NextRepeat.TryGetValue(key, out double next) && totalSeconds >= next)
				{
					_NextRepeat[key] = totalSeconds + Settings.PauseBetweenKeyPressRepeatSeconds;
					KeyboardEvents.Add(new InputEventKeyboard(KeyboardEvent.Press, new InputEventKeyboard(KeyboardEvent.Down, key, modifiers)));
				}
			}
			_KeysDown = keysDown;

			MousePosition = mouse.Position;
			AddMouseButtonEvents(MouseButton.Left, _Mouse.LeftButton, mouse.LeftButton, modifiers);
			AddMouseButtonEvents(MouseButton.Right, _Mouse.RightButton, mouse.RightButton, modifiers);
			AddMouseButtonEvents(MouseButton.Middle, _Mouse.MiddleButton, mouse.MiddleButton, modifiers);
			if (mouse.ScrollWheelValue != _Mouse.ScrollWheelValue)
				MouseEvents.Add(new InputEventMouse(MouseEvent.WheelScroll, MouseButton.None, MousePosition, (_Mouse.ScrollWheelValue - mouse.ScrollWheelValue) / 120, modifiers));
			bool moved = mouse.Position != _Mouse.Position;
			_Mouse = mouse;

			if (isWindowActive && (KeyboardEvents.Count > 0 || MouseEvents.Count > 0 || moved))
				_LastActiveSeconds = totalSeconds;
		}

		private void AddMouseButtonEvents(MouseButton button, ButtonState was, ButtonState now, KeyModifiers modifiers)
		{
			if (was != now)
				MouseEvents.Add(new InputEventMouse(now == ButtonState.Pressed ? MouseEvent.Down : MouseEvent.Up, button, MousePosition, 0, modifiers));
		}

		public bool HandleKeyboardEvent(KeyboardEvent type, Keys key, bool shift = false, bool alt = false, bool control = false, bool checkChatModal = false)
		{
			if (checkChatModal && CoreBusServices.Get<UserInterface>().KeyboardFocusControl?.IsEditable == true)
				alt = true;

			foreach (InputEventKeyboard e in KeyboardEvents)
			{
				if (!e.Handled && e.EventType == type && e.KeyCode == key && e.Shift == shift && e.Alt == alt && e.Control == control)
				{
					e.Handled = true;
					return true;
				}
			}
			return false;
		}

		public bool HandleMouseEvent(MouseEvent type, MouseButton button)
		{
			foreach (InputEventMouse e in MouseEvents)
			{
				if (!e.Handled && e.EventType == type && e.Button == button)
				{
					e.Handled = true;
					return true;
				}
			}
			return false;
		}
	}
}
