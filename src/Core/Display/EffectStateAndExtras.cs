/*
 * Pairs an EffectState with a transparency flag and an optional scissor rectangle, where a null
 * scissor means none was given.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Display
{
	internal class EffectStateAndExtras
	{
		public readonly EffectState Effect;
		public readonly Rectangle? Scissor;
		public readonly bool IsTransparent;
		public EffectStateAndExtras(EffectState effect, bool isTransparent = false, Rectangle? scissor = null)
		{
			Effect = effect;
			IsTransparent = isTransparent;
			Scissor = scissor;
		}
		public override string ToString()
		{
			// Needs Effect and its inner Effect to be non-null.
			return string.Format("Batch Effect={0} Transparent={1}", Effect.Effect.Name, IsTransparent);
		}
	}
}
