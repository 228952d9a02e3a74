/*
 * UI draw layers in order from Below = 0 to Top = 4. Count = 5 is the number of real layers, so it
 * can size per-layer arrays.
 */
namespace BELRIRA.Core.UI
{
	internal enum UILayer
	{
		Below = 0,
		Default = 1,
		OverDefault = 2,
		OverOverDefault = 3,
		Top = 4,
		Count = 5
	}
}
