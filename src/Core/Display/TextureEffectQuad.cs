/*
 * Groups a texture, an effect state and a vertex array, and compares quads with == on all three,
 * which for the vertex array means the same array instance.
 */
using BELRIRA.Assets;

namespace BELRIRA.Core.Display
{
	public class TextureEffectQuad
	{
		internal readonly BelriraTexture Texture;
		internal readonly EffectState Effect;
		internal readonly VxData[] Vertices;

		internal TextureEffectQuad(BelriraTexture t, EffectState e, VxData[] vs)
		{
			Texture = t;
			Effect = e;
			Vertices = vs;
		}

		public override bool Equals(object obj)
		{
			return
				obj is TextureEffectQuad quad &&
				quad.Texture == Texture &&
				quad.Effect == Effect &&
				quad.Vertices == Vertices;
		}

		public override int GetHashCode()
		{
			// Leaves Effect out, which still agrees with Equals because equal quads share the same
			// texture and vertices.
			return Texture.GetHashCode() ^ Vertices.GetHashCode();
		}
	}

}
