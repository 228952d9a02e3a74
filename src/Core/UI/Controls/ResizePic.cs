/*
 * Draws a control as a nine-slice grid in which the corner textures keep their own size while the
 * edge and center textures stretch to fill the control. Draw splits the height into three rows
 * using the heights of the top-left and bottom-left textures. DrawRow then splits each row using
 * the widths of that row's left and right textures.
 */
using Microsoft.Xna.Framework;
using System.Diagnostics.CodeAnalysis;
using BELRIRA.Assets;
using BELRIRA.Core.UI;

namespace BELRIRA.Core.UI.Controls
{
    /// <summary>
    /// Creates an object made up of 9 images, where the four corners are static but can be resized
    /// on the sides and center
    /// </summary>
    [SuppressMessage("Readability", "CA1707", Justification = "API consistency")]
    internal class ResizePic : AControl
    {
        /// <summary>
        /// Read as three rows of three in row-major order, indexed row * 3 + column, so it needs at
        /// least nine entries.
        /// </summary>
        protected IBelriraTexture[] _Textures;

        internal ResizePic(int w, int h, IBelriraTexture[] textures) : base()
        {
            Size = new Point(w, h);
            _Textures = textures;
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            float topH = _Textures[0].LocalHeight;
            float botH = _Textures[6].LocalHeight;

            DrawRow(batch, 0, position, topH);
            // With Height 100, topH 10 and botH 12, the middle row starts at Y + 10 and is 78
            // tall.
            DrawRow(batch, 1, new Point(position.X, (int)((float)position.Y + topH)), (float)Height - topH - botH);
            DrawRow(batch, 2, new Point(position.X, (int)((float)position.Y + (float)Height - botH)), botH);
            base.Draw(batch, position, totalSeconds);
        }

        private void DrawRow(IUIDisplayBatch batch, int row, Point position, float h)
        {
            // Skips a row that collapses when the control is shorter than the top and bottom
            // textures combined.
            if (h <= 0) { return; }
            int offsetIndex = row * 3;
            float leftW = _Textures[offsetIndex].LocalWidth;
            float rightW = _Textures[offsetIndex + 2].LocalWidth;

            if (leftW > 0)
            {
                batch.DrawUI(_Textures[offsetIndex], new Vector3(position.X, position.Y, 0), new Vector2(leftW, h));
            }

            // The center stretches to Width minus both side widths, so Width 200 with sides 8 and
            // 8 gives 184 starting at X + 8.
            batch.DrawUI(_Textures[offsetIndex + 1], new Vector3(position.X + leftW, position.Y, 0), new Vector2(((float)Width) - leftW - rightW, h));

            if (rightW > 0)
            {
                batch.DrawUI(_Textures[offsetIndex + 2], new Vector3(position.X + ((float)Width) - rightW, position.Y, 0), new Vector2(rightW, h));
            }
        }
    }

}
