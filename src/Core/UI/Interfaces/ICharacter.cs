/*
 * Contract for a font glyph. It exposes a size and an extra width, a vertical offset, and a
 * horizontal offset that depends on italic. GetUV gives the texture, size and UV rectangle for a
 * bold, italic, outlined and underlined combination.
 */
using BELRIRA.Assets;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Interfaces
{
	public interface ICharacter
	{
		int Height { get; set; }
		int Width { get; set; }
		int ExtraWidth { get; set; }

		int YOffset();
		int XOffset(bool isItalic);
		void GetUV(bool isBold, bool isItalic, bool isOutlined, bool isUnderlined, out BelriraTexture t, out Vector2 size, out Vector4 uv);
	}
}
