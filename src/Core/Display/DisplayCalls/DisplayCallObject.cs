/*
 * Draws one mesh, or one submesh of it, with a world matrix, textures and effect parameters. Calls
 * are pooled in a static queue: Dequeue gives a cleared or new call, SetGeometry or SetSubmesh
 * fills it, and EnqueueAndClear returns it. Draw binds textures unless the effect overrides them,
 * applies each parameter, switches off culling for two-sided geometry and then issues an indexed
 * triangle-list draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using BELRIRA.Assets;
using BELRIRA.Assets.Geometry;

namespace BELRIRA.Core.Display.DisplayCalls
{
    internal class DisplayCallObject : DisplayCall
    {
        /// <summary>
        /// Pool shared by all calls; the constructor is private, so only Dequeue creates them.
        /// </summary>
        static readonly Queue<DisplayCallObject> _QueuedVertexLists = new Queue<DisplayCallObject>(256);

        internal static void EnqueueAndClear(DisplayCallObject call)
        {
            call.Clear();
            _QueuedVertexLists.Enqueue(call);
        }

        internal static DisplayCallObject Dequeue()
        {
            DisplayCallObject dc;
            if (_QueuedVertexLists.Count > 0)
            {
                dc = _QueuedVertexLists.Dequeue();
                dc.Clear();
            }
            else
                dc = new DisplayCallObject();

            return dc;
        }

        /// <summary> Use instead of SetSubmesh if submesh is null </summary>
        public BelriraGeometryMesh Geometry;
        /// <summary>
        /// A null Submesh selects the whole-mesh path in Draw.
        /// </summary>
        public BelriraGeometrySubmesh Submesh;
        public Matrix WorldMatrix;
        public IBelriraTexture[] Textures;
        public IEffectParam[] Parameters;

        private DisplayCallObject()
        {}
        
        /// <summary>
        /// Leaves Submesh untouched, so a whole-mesh draw relies on Clear having nulled it.
        /// </summary>
        public void SetGeometry(BelriraGeometryMesh geometry, Matrix world, IBelriraTexture[] textures, params IEffectParam[] parameters)
        {
            Geometry = geometry;
            WorldMatrix = world;
            Textures = textures;
            Parameters = parameters;
        }

        public void SetSubmesh(BelriraGeometryMesh geometry, BelriraGeometrySubmesh submesh, Matrix world, IBelriraTexture[] textures, params IEffectParam[] parameters)
        {
            SetGeometry(geometry, world, textures, parameters);
            Submesh = submesh;
        }

        public override void Draw(GraphicsDevice graphics, EffectState effect, Texture2D pixel)
        {
            if (Submesh == null)
            {
                if (!effect.IsTextureOverride)
                {
                    // With no texture array the pixel texture fills slot 0; otherwise each entry
                    // goes to the slot of the same index, and a null entry clears its slot.
                    if (Textures == null)
                        graphics.Textures[0] = pixel;
                    else
                        for (var i = 0; i < Textures?.Length; ++i)
                            graphics.Textures[i] = Textures[i]?.Texture;
                }

                // Parameters is iterated without a null check; the params signature of the setters
                // gives an empty array when none are passed.
                foreach (var item in Parameters)
                    item.Apply(effect);
                
                // Culling is only switched off here; this method does not restore the earlier
                // rasterizer state.
                if (Geometry.RenderFlags.HasFlag(BelriraRenderFlags.TwoSided))
                    graphics.RasterizerState = Effects.CullNone;

                DrawSimpleTriList(graphics, effect, WorldMatrix, Geometry.Vertices, Geometry.Indices);
            }
            else
            {
                if (!effect.IsTextureOverride)
                {
                    // Only slot 0 is bound on this path: a TextureIndex0 of 127 binds the pixel
                    // texture, and any other value indexes Textures.
                    if (Submesh.TextureIndex0 == 127)
                        graphics.Textures[0] = pixel;
                    else
                        graphics.Textures[0] = Textures[Submesh.TextureIndex0].Texture;
                }

                foreach (var item in Parameters)
                    item.Apply(effect);
                
                if (Submesh.RenderFlags.HasFlag(BelriraRenderFlags.TwoSided))
                    graphics.RasterizerState = Effects.CullNone;

                DrawSimpleTriList(graphics, effect, WorldMatrix, Geometry.Vertices, Geometry.Indices, Submesh);
            }
        }

        /// <summary>
        /// Resets geometry, submesh and textures; the world matrix and parameters stay until the
        /// next setter call.
        /// </summary>
        public override void Clear()
        {
            Geometry = null;
            Submesh = null;
            Textures = null;
        }

        /// <summary>
        /// Both overloads set the world matrix, copy whatever texture is in slot 0 into the effect,
        /// apply pass 0 and draw, so slot 0 must be bound before they run.
        /// </summary>
        private void DrawSimpleTriList(GraphicsDevice graphics, EffectState effect, Matrix world,
                                              VxData[] vertices, short[] indices)
        {
            effect.Effect.Parameters["WorldMatrix"].SetValue(world);
            effect.Effect.Parameters["Texture"].SetValue(graphics.Textures[0]); // Apply binds the effect's texture to slot 0
            effect.Effect.CurrentTechnique.Passes[0].Apply();
            // Draws every index, for example 36 indices as 12 triangles.
            graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices,
                                               0, vertices.Length,
                                               indices, 0, indices.Length/3,
                                               VxData.VertexDeclaration);
        }

        private void DrawSimpleTriList(GraphicsDevice graphics, EffectState effect, Matrix world, VxData[] vertices,
                                       short[] indices, BelriraGeometrySubmesh submesh)
        {
            effect.Effect.Parameters["WorldMatrix"].SetValue(world);
            effect.Effect.Parameters["Texture"].SetValue(graphics.Textures[0]); // Apply binds the effect's texture to slot 0
            effect.Effect.CurrentTechnique.Passes[0].Apply();
            // Only the submesh's range is drawn, IndexCount/3 triangles from IndexStart, while all
            // vertices stay addressable.
            graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices,
                                               0, vertices.Length,
                                               indices, submesh.IndexStart, submesh.IndexCount/3,
                                               VxData.VertexDeclaration);
        }
    }
}
