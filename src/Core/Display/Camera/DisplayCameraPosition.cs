/*
 * Where a DisplayCamera stands: the point it looks at, its rotation about the vertical axis and its
 * pitch (both in degrees), and its zoom. Interpolate gives the position a fraction of the way
 * between two, turning the short way round.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Display.Camera
{
    internal class DisplayCameraPosition
    {
        internal Vector3 Position { get; set; }
        internal float Rotation { get; set; }
        internal float Pitch { get; set; }
        internal float Zoom { get; set; }

        internal DisplayCameraPosition(Vector3 position, float rotation, float pitch, float zoom)
        {
            Position = position;
            Rotation = rotation;
            Pitch = pitch;
            Zoom = zoom;
        }

        internal DisplayCameraPosition(float x, float y, float z, float rotation, float pitch, float zoom)
            : this(new Vector3(x, y, z), rotation, pitch, zoom)
        {
        }

        /// <summary>
        /// amount 0 gives source, 1 gives goal; the rotation takes the shorter arc, so 270 to 0
        /// passes through 315.
        /// </summary>
        internal static DisplayCameraPosition Interpolate(DisplayCameraPosition source, DisplayCameraPosition goal, float amount)
        {
            float turn = ((goal.Rotation - source.Rotation) % 360f + 540f) % 360f - 180f;
            return new DisplayCameraPosition(
                Vector3.Lerp(source.Position, goal.Position, amount),
                source.Rotation + turn * amount,
                MathHelper.Lerp(source.Pitch, goal.Pitch, amount),
                MathHelper.Lerp(source.Zoom, goal.Zoom, amount));
        }
    }
}
