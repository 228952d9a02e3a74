/*
 * Keyboard modifier bits; Shift, Alt and Control are separate bits, so they can be combined.
 */
using System;

namespace BELRIRA.Core.Input
{
	[Flags]
	public enum KeyModifiers
	{
		None = 0,
		Shift = 0x1,
		Alt = 0x2,
		Control = 0x4
	}
}
