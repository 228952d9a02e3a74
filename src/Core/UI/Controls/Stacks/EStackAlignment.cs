/*
 * Alignment choices for a stack control: default, left/top or right/bottom.
 */
namespace BELRIRA.Core.UI.Controls.Stacks
{
	internal enum EStackAlignment
	{
		Default,
		LeftTop,
		RightBottom
	}
}
