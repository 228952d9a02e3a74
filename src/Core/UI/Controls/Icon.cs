/*
 * Draws a texture region over the control's area. Made from a texture alone, the icon takes the
 * texture's size; made with a size, the texture is stretched to it, and a UV rectangle, when given,
 * picks the part of the texture to draw (pixel UVs are turned into fractions by the batch). Hue
 * tints it, DrawData is handed to the sprite effect (the palette of item icons), and
 * AlwaysDrawAsAlpha draws it alpha-blended even when the hue is opaque.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;

namespace BELRIRA.Core.UI.Controls
{
	internal class Icon : AControl
	{
		private readonly Vector4? _UV;

		internal IBelriraTexture Texture { get; set; }
		internal Color Hue { get; set; } = Color.White;
		internal Vector4 DrawData { get; set; }
		internal virtual bool AlwaysDrawAsAlpha { get; set; }

		internal Icon(IBelriraTexture texture)
			: this(texture?.LocalWidth ?? 0, texture?.LocalHeight ?? 0, texture)
		{
		}

		internal Icon(int width, int height, IBelriraTexture texture)
		{
			Size = new Point(width, height);
			Texture = texture;
		}

		internal Icon(int width, int height, IBelriraTexture texture, Vector4 uv)
			: this(width, height, texture)
		{
			_UV = uv;
		}

		/// <summary>
		/// The texture drawn this frame; IconInput swaps it for the pointer's state.
		/// </summary>
		protected virtual IBelriraTexture CurrentTexture => Texture;

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			IBelriraTexture texture = CurrentTexture;
			if (texture != null)
			{
				batch.DrawUI(texture, new Vector3(position.X, position.Y, 0), new Vector2(Width, Height), _UV, Hue, DrawData, AlwaysDrawAsAlpha);
			}

			base.Draw(batch, position, totalSeconds);
		}
	}
}
