/*
 * Bundles a shader Effect with two flags, one for texture override and one for drawing over
 * everything, plus a setup callback that gets the batch, device and projection, view and world
 * matrices before drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	public class EffectState
	{
		internal readonly Effect Effect;
		internal readonly bool IsTextureOverride;
		internal readonly bool OverEverything;
		internal readonly EffectStateSetupHandler DoSetup;
		internal EffectState(
			Effect effect,
			bool isTextureOverride,
			bool overEverything,
			EffectStateSetupHandler doSetup)
		{
			Effect = effect;
			IsTextureOverride = isTextureOverride;
			OverEverything = overEverything;
			DoSetup = doSetup;
		}
		internal delegate void EffectStateSetupHandler(
			DisplayBatch batch,
			EffectStateAndExtras effect,
			GraphicsDevice graphics,
			Matrix projection,
			Matrix view,
			Matrix world);
	}
}
