/*
 * An inline picture in laid-out text, of a fixed size. The renderer gives its image the area it
 * lands on and, when the picture sits in a link, the number of that link.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public class ImageElement : AElement
    {
        internal class Image
        {
            internal IBelriraTexture Texture;
            internal Rectangle Area;
            internal int LinkIndex;
        }

        internal readonly Image AssociatedImage;

        internal ImageElement(StyleState style, IBelriraTexture texture, int width, int height)
            : base(style)
        {
            AssociatedImage = new Image { Texture = texture };
            Width = width;
            Height = height;
        }
    }
}
