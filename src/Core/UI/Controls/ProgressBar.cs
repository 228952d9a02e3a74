using Microsoft.Xna.Framework;
using BELRIRA.Core;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	/// <summary>A rudimentary, but implemented, progress/loading bar to check in on the status of a long running process.</summary>
	/// <remarks>
	/// The Progress bar class is a simple, but fully functional control which allows developers and designers to track a running process. It gives a visual verification that a process is running.
	/// </remarks>
	class ProgressBar : AControl
	{
		internal float Value;
		internal Color HueEdge = new Color(192, 192, 192);
		internal Color HueFill = new Color(129, 129, 129);

		public ProgressBar(int width, int height)
		{
			Width = width;
			Height = height;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			DrawRectFilled(batch, new Rectangle(1, 1, (int)((Width - 2) * Value), Height - 2), HueFill);
			DrawRect(batch, new Rectangle(0, 0, Width, Height), HueEdge);

			base.Draw(batch, position, totalSeconds);
		}
	}
}
