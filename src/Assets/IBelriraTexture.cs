/*
 * Contract for a texture view: a named region of a backing BelriraTexture, given as a UV
 * rectangle with a local size and offset. Further regions can be cut from a view by name, by tile
 * index in an icon grid, or by explicit UVs. Each cut yields another IBelriraTexture, so cuts can
 * be chained.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.FileSystem.Processors;

namespace BELRIRA.Assets
{
	public interface IBelriraTexture
	{
		string Name { get; }
		Vector4 LocalUV { get; }
		int LocalWidth { get; }
		int LocalHeight { get; }
		int LocalOffsetX { get; }
		int LocalOffsetY { get; }
		BelriraTexture Texture { get; }

		/// <summary>
		/// GNLT and GNLTA have the same signatures as GetNamedLocalTexture and
		/// GetNamedLocalTextureArray.
		/// </summary>
		IBelriraTexture GNLT(string name);
		IBelriraTexture[] GNLTA(string name, int size);
		IBelriraTexture GetNamedLocalTexture(string name);
		IBelriraTexture[] GetNamedLocalTextureArray(string name, int size);

		IBelriraTexture GetTileTexture(int iconIndex, int iconSize);
		IBelriraTexture GetLocalTexture(int width, int height, Vector4 uv, bool insetTexel = false);
		Vector4 GetSpriteUVsFromIndexedIcon(int iconIndex, int iconSize);
		void SaveAsPng(string filename);
	}
}
