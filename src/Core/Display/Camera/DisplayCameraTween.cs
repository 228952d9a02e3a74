/*
 * Camera easing flags; EaseInOut is EaseIn | EaseOut, so a flag test for either bit succeeds on
 * it.
 */
using System;

namespace BELRIRA.Core.Display.Camera
{
	[Flags]
	internal enum DisplayCameraTween
	{
		None = 0,
		EaseIn = 0b01,
		EaseOut = 0b10,
		EaseInOut = 0b11
	}
}
