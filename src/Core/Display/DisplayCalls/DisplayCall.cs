using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display.DisplayCalls
{
	/// <summary>
	/// Does an action with the graphics device.
	/// </summary>
	internal abstract class DisplayCall
	{
		protected DisplayCall() {}
		public abstract void Draw(GraphicsDevice graphics, EffectState effect, Texture2D texture);
		public abstract void Clear();
	}
}
