/*
 * A rectangle in float coordinates: where rendered text is drawn and which part of it is shown.
 */
namespace BELRIRA.Core.UI.Text
{
	public struct RectangleF
	{
		internal float X;
		internal float Y;
		internal float Width;
		internal float Height;
	}
}
