/*
 * Contract for a scroll bar: the step size and current value, plus max and lock states.
 */
namespace BELRIRA.Core.UI.Interfaces
{
	internal interface IScrollBar
	{
		int ScrollDelta { get; set; }
		int ScrollValue { get; set; }

		bool ScrollIsAtMax { get; }
		bool IsScrollLocked { get; }
	}
}
