/*
 * A frame that takes the mouse, for tiles the player clicks (inventory slots, party tiles): its
 * owner subscribes to the clicks, and the frame draws as any Frame.
 */
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class FrameClickable : Frame
	{
		internal override bool HandlesMouseInput => true;

		internal FrameClickable(int width, int height)
			: base(width, height)
		{
		}
	}
}
