/*
 * One mouse event of a frame: a button going down or up, or a wheel scroll, with the window-pixel
 * point where it happened and the modifier keys held. WheelValue is the scroll amount of a
 * WheelScroll event in notches (MonoGame counts 120 a notch), positive toward the user: down a list,
 * which ScrollBar moves ScrollDelta pixels a notch.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Input
{
	public class InputEventMouse : InputEvent
	{
		internal readonly MouseEvent EventType;
		internal readonly MouseButton Button;
		internal readonly Point Position;
		internal readonly int WheelValue;

		internal InputEventMouse(MouseEvent eventType, MouseButton button, Point position, int wheelValue, KeyModifiers modifiers)
			: base(modifiers)
		{
			EventType = eventType;
			Button = button;
			Position = position;
			WheelValue = wheelValue;
		}

		public override string ToString() { return string.Format("{0} {1} {2}", EventType, Button, Position); }
	}
}
