/*
 * Draws a texture projected onto existing geometry as a decal. Instances come from a static pool:
 * Dequeue hands out a cleared or new call, SetData fills it, and EnqueueAndClear returns it. Draw
 * sets the shared decal parameters once, then walks each target instance's object tree. For every
 * node it composes the node's own rotation and translation into the world matrix, then draws each
 * visible mesh or submesh with its Z range and hue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using BELRIRA.Assets;
using BELRIRA.Assets.Geometry;

namespace BELRIRA.Core.Display.DisplayCalls
{
    internal class DisplayCallDecal : DisplayCall
    {
        // Overhead view matrix for rendering decals
        public static readonly Matrix ViewMatrixDecal = Matrix.CreateLookAt(-Vector3.UnitZ, Vector3.Zero, -Vector3.UnitY);

        /// <summary>
        /// Pool of reusable calls; the constructor is private, so every call comes from Dequeue.
        /// </summary>
        private static readonly Queue<DisplayCallDecal> _QueuedCalls = new Queue<DisplayCallDecal>(256);

        internal static void EnqueueAndClear(DisplayCallDecal call)
        {
            call.Clear();
            _QueuedCalls.Enqueue(call);
        }
        
        /// <summary>
        /// Clears again on the way out, so a call is blank whether it came from the pool or is new.
        /// </summary>
        internal static DisplayCallDecal Dequeue()
        {
            DisplayCallDecal dc;
            if (_QueuedCalls.Count > 0)
            {
                dc = _QueuedCalls.Dequeue();
                dc.Clear();
            }
            else
                dc = new DisplayCallDecal();
            
            return dc;
        }

        Vector3 _ProjectionPosition;
        Vector2 _ProjectionSize;
        IBelriraTexture _Texture;
        IEnumerable<BelriraObjectInstance> _DecaledGeometry;
        /// <summary>
        /// When set, the decal is applied at any depth instead of within the mesh's Z window.
        /// </summary>
        bool _FlagIngoreZ;
        Color _Hue;

        private DisplayCallDecal()
        {}

        internal void SetData(Vector3 position, Vector2 size, IBelriraTexture texture, IEnumerable<BelriraObjectInstance> decalGeometry, Color? hue = null, bool ignoreZ = false)
        {
            _ProjectionPosition = position;
            // Stores the reciprocal of the size: a 4 by 2 decal is passed to the effect as 0.25 by
            // 0.5, and a zero component gives infinity.
            _ProjectionSize = new Vector2(1.0f / size.X, 1.0f / size.Y);
            _Texture = texture;
            _DecaledGeometry = decalGeometry;
            // A missing hue means white.
            _Hue = hue ?? Color.White;
            _FlagIngoreZ = ignoreZ;
        }

        /// <summary>
        /// Texture and hue are kept until the next SetData overwrites them.
        /// </summary>
        public override void Clear()
        {
            _DecaledGeometry = null;
            _ProjectionPosition = Vector3.Zero;
            _ProjectionSize = Vector2.Zero;
            _FlagIngoreZ = false;
        }

        /// <summary>
        /// SetData must have run first, since the texture and geometry list are read without
        /// checks.
        /// </summary>
        public override void Draw(GraphicsDevice graphics, EffectState effect, Texture2D pixel)
        {
            effect.Effect.Parameters["DecalPosition"].SetValue(_ProjectionPosition);
            effect.Effect.Parameters["DecalSize"].SetValue(_ProjectionSize);
            effect.Effect.Parameters["DecalUV"].SetValue(_Texture.LocalUV);

            graphics.Textures[0] = _Texture.Texture;

            // Each instance starts from its own world matrix.
            foreach (var item in _DecaledGeometry)
                DrawRecursiveObject(graphics, effect.Effect, item.World, item.Object);
        }
        
        private void DrawRecursiveObject(GraphicsDevice graphics, Effect effect, Matrix worldMatrix, BelriraObject parent)
        {
            // A hidden object returns before its children, so its whole subtree is skipped.
            if (!parent.IsRendered)
                return;

            if (parent.Position != null)
            {
                Matrix? stack = null;

                var pos = parent.Position;
                // Local rotation applies X, then Y, then Z, in degrees, followed by translation;
                // with these row-vector matrices, stack * worldMatrix puts the node's local
                // transform before its parent's.
                if (pos.Rotation != Vector3.Zero)
                {
                    var mat =
                        Matrix.CreateRotationX(MathHelper.ToRadians(
                                                   pos.Rotation.X))*
                        Matrix.CreateRotationY(MathHelper.ToRadians(
                                                   pos.Rotation.Y))*
                        Matrix.CreateRotationZ(MathHelper.ToRadians(
                                                   pos.Rotation.Z));
                    stack = (stack ?? Matrix.Identity) * mat;
                }
                if (pos.Translation != Vector3.Zero)
                {
                    var mat = Matrix.CreateTranslation(pos.Translation);
                    stack = (stack ?? Matrix.Identity)*mat;
                }
                // Nodes with zero rotation and translation pass the incoming matrix on unchanged.
                if (stack != null)
                    worldMatrix = stack.Value * worldMatrix;
            }

            var parentMesh = parent as BelriraGeometryMesh;
            if (parentMesh != null)
            {
                // A mesh with no submesh list draws all its indices; otherwise each submesh draws
                // its own index range.
                if (parentMesh.Submeshes == null)
                    DrawGeometry(graphics, effect, parentMesh, worldMatrix);
                else
                    foreach (var sub in parentMesh.Submeshes)
                        DrawGeometry(graphics, effect, parentMesh, worldMatrix, sub);
            }

            // Children inherit the matrix built for this node.
            foreach (BelriraObject child in parent.GetChildren())
                DrawRecursiveObject(graphics, effect, worldMatrix, child);
        }

        private void DrawGeometry(GraphicsDevice graphics, Effect effect, BelriraGeometryMesh geometry, Matrix world, BelriraGeometrySubmesh submesh = null)
        {
            // The Z window bounds where the decal applies: the full float range when ignoring Z,
            // ±1 for height-dependent meshes and ±100 otherwise.
            if (_FlagIngoreZ)
            {
                effect.Parameters["DecalMaxZ"].SetValue(float.MaxValue);
                effect.Parameters["DecalMinZ"].SetValue(float.MinValue);
            }
            else
            {
                effect.Parameters["DecalMaxZ"].SetValue(geometry.IsDecalHeightDependent ? 1f : 100f);
                effect.Parameters["DecalMinZ"].SetValue(geometry.IsDecalHeightDependent ? -1f : -100f);
            }

            effect.Parameters["WorldMatrix"].SetValue(world);
            effect.Parameters["DecalHue"].SetValue(_Hue.ToVector4());
            effect.Parameters["Texture"].SetValue(_Texture.Texture); // Apply binds the effect's texture to slot 0
            // Parameters must be set before the pass is applied, so each mesh part applies it
            // again after updating the world matrix and Z window.
            effect.CurrentTechnique.Passes[0].Apply();

            // Triangle count is index count divided by three; a submesh starts at its IndexStart
            // while the full vertex array stays addressable.
            if (submesh == null)
                graphics.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, geometry.Vertices, 0, geometry.Vertices.Length,
                    geometry.Indices, 0, geometry.Indices.Length / 3, VxData.VertexDeclaration);
            else
                graphics.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, geometry.Vertices, 0, geometry.Vertices.Length,
                    geometry.Indices, submesh.IndexStart, submesh.IndexCount/3, VxData.VertexDeclaration);
        }
    }
}
