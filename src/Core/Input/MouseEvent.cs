/*
 * Kinds of mouse event, from plain moves and wheel scrolls to drags and clicks.
 */
namespace BELRIRA.Core.Input
{
	public enum MouseEvent
	{
		Move,
		Down,
		Up,
		WheelScroll,
		DragBegin,
		DragEnd,
		Click,
		DoubleClick
	}
}
