/*
 * The fixed settings a DisplayCamera starts from: field of view (degrees), tile size and the
 * camera's offset within a tile, the rotations, pitches and zooms it may take (the first of each
 * is its start), and whether it projects isometrically. AspectRatio scales the output's aspect
 * ratio and starts at 1.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Display.Camera
{
    internal class DisplayCameraProfile
    {
        internal float FieldOfView { get; }
        internal float AspectRatio { get; } = 1f;
        internal Vector3 TileSize { get; }
        internal Vector3 Offset { get; }
        internal float[] Rotations { get; }
        internal float[] Pitches { get; }
        internal float[] Zooms { get; }
        internal bool IsIsometric { get; }

        /// <summary>
        /// heightCamera is the eye height in tiles; the camera is placed by offset.Z, so the value
        /// is not kept.
        /// </summary>
        internal DisplayCameraProfile(float fieldOfView, float heightCamera, Vector3 tileSize, Vector3 offset, float[] rotations, float[] pitches, float[] zooms, bool isIsometric)
        {
            FieldOfView = fieldOfView;
            TileSize = tileSize;
            Offset = offset;
            Rotations = rotations;
            Pitches = pitches;
            Zooms = zooms;
            IsIsometric = isIsometric;
        }
    }
}
