/*
 * Holds a texture region and a pixel size for an entry icon, and draws it at a given point at
 * depth zero with that size.
 */
using BELRIRA.Assets;
using BELRIRA.Core.UI.Interfaces;

using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Text
{
    class RenderedTextListIcon
    {
        public readonly IBelriraTexture Texture;
        public readonly Vector4 UV;
        public readonly Point Size;

        public RenderedTextListIcon(Point size, IBelriraTexture texture, Vector4 uv)
        {
            Size = size;

            Texture = texture;
            UV = uv;
        }

        public void Draw(IUIDisplayBatch batch, Point position)
        {
            batch.DrawUI(Texture, new Vector3(position.X, position.Y, 0), new Vector2(Size.X, Size.Y), UV, data: null);
        }
    }
}
