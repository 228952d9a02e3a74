/*
 * Records one transparent item to draw later: the effect with extras, the originating call, a
 * vertex offset into it and a Z value. DrawOne draws a single six-vertex quad from a vertex-list
 * call at that offset.
 */
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display.DisplayCalls
{
    internal struct DisplayCallTransparent
    {
        public readonly EffectStateAndExtras Effect;
        public readonly DisplayCall Call;
        public readonly int Index;
        public readonly float Z;

        /// <summary>
        /// Indices 0 to 5 address the six vertices that start at Index, drawn as two triangles.
        /// </summary>
        static readonly short[] _IndexBufferQuadSingle = new short[] { 0, 1, 2, 3, 4, 5 };

        public DisplayCallTransparent(EffectStateAndExtras effect, DisplayCall call, int index, float z)
        {
            Effect = effect;
            Call = call;
            Index = index;
            Z = z;
        }

        public void DrawOne(GraphicsDevice graphics, EffectStateAndExtras effect, Texture2D pixel)
        {
            // Calls of any other type draw nothing.
            var call = Call as DisplayCallVertexList;
            if (call != null)
            {
                if (!effect.Effect.IsTextureOverride)
                {
                    // Slot 0 is reassigned only when it holds a different texture; the effect
                    // parameter and pass are still set whenever textures are not overridden.
                    if (graphics.Textures[0] != call.Texture)
                        graphics.Textures[0] = call.Texture;
                    effect.Effect.Effect.Parameters["Texture"].SetValue(call.Texture); // Apply binds the effect's texture to slot 0
                    effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
                }

                // Index serves as the base vertex into the call's vertex array.
                graphics.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, call.Vertices, Index,	6, _IndexBufferQuadSingle, 0, 2, VxData.VertexDeclaration);
            }
        }
    }
}
