/*
 * Carries the outcome of one collision test between two polygons: whether they overlap now,
 * whether they will this frame, and the minimum vector that separates them.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Systems.Resolve
{
    public struct CollisionResult
    {
        public bool WillIntersect;          // Are the entities going to intersect this frame
        public bool AreIntersecting;        // Are the entities currently intersecting

        public Vector2 MinimumTranslation;  // Minimum Translation Vector, i.e. if you move the polygon by
                                            //   this vector, it will no longer be intersecting polygon2
    }
}
