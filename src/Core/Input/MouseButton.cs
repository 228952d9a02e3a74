using System;

namespace BELRIRA.Core.Input
{
	/// <summary>
	/// Mouse button flags; Left, Right and Middle each take a single bit, so they can be combined.
	/// </summary>
	[Flags]
	public enum MouseButton
	{
		Left = 0x01,
		Right = 0x02,
		Middle = 0x04,
		XButton1 = 0x08,
		XButton2 = 0x10,
		None = 0x7F
	}
}
