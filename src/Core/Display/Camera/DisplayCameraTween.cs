/*
 * Camera easing flags; EaseInOut is EaseIn | EaseOut, so a flag test for either bit succeeds on
 * it. EaseReverse marks a move that returns to where it started; DisplayCamera.Move drops it when a
 * new move interrupts one in progress.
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
		EaseInOut = 0b11,
		EaseReverse = 0b100
	}
}
