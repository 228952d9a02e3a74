/*
 * Contract for scrollable content: current, maximum and visible extent, plus an at-maximum test.
 */
namespace BELRIRA.Core.UI.Interfaces
{
	internal interface IScrollable
	{
		bool ScrollIsAtMax { get; }
		int ScrollMax { get; }
		int ScrollValue { get; set; }
		int VisibleHeight { get; }
	}
}
