/*
 * Batched drawing contract for UI and world geometry. A frame starts with Begin, which can reset
 * depth and clear to a colour. Sprites, text, quads, triangles, models and decals are queued next.
 * EndUI finishes the frame, or End does with projection, view and world matrices. Most world calls
 * take an effect key, such as those in EffectNames, and asAlphaBlend chooses alpha-blended
 * drawing.
 */
using System.Collections;
using System.Collections.Generic;
using BELRIRA.Assets;
using BELRIRA.Assets.Geometry;
using BELRIRA.Core.Display;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.UI
{
    public interface IUIDisplayBatch
    {
        HackticsMapLight Light { get; }
        Viewport Viewport { get; }

        void Begin(bool resetZ = false, Color? clear = null);
        void EndUI();
        void End(Matrix projection, Matrix view, Matrix world);
        void SetScissorRect(Rectangle? r);

        /// <summary>
        /// DrawUI leaves area, uv, hue and data optional, while DrawSprite requires them along with
        /// an explicit effect name.
        /// </summary>
        bool DrawUI(IBelriraTexture texture, Vector3 position, Vector2? area = null, Vector4? uv = null,
            Color? hue = null, Vector4? data = null, bool asAlphaBlend = false);

        bool DrawSprite(string effectName, IBelriraTexture texture, Vector3 position, Vector2 area,
            Vector4 uv, Color hue, Vector4 data,
            bool asAlphaBlend = false, Vector3? rotation = null, Vector4? skew = null);
        
        /// <summary>
        /// Same parameters as DrawSprite, but takes a raw FNA Texture2D instead of an
        /// IBelriraTexture.
        /// </summary>
        bool DrawSpriteTexture2D(string effectName, Texture2D texture, Vector3 position, Vector2 area,
            Vector4 uv, Color hue, Vector4 data,
            bool asAlphaBlend = false, Vector3? rotation = null, Vector4? skew = null);

        /// <summary>
        /// xScroll and yScroll shift the text within dest, and src selects the part of the text to
        /// draw.
        /// </summary>
        void DrawText(RenderedTextChar[] text, Rectangle dest, int xScroll, int yScroll, Rectangle src, Color? hue = null);

        void DrawWorldText(string effectName, VxData[] vs, RenderedTextChar[] text, RectangleF dest, RectangleF src, float zoom, Color? hue = null);

        /// <summary>
        /// The quad and triangle calls take a vertex array the caller builds, plus the texture to
        /// sample.
        /// </summary>
        bool DrawWorldQuad(string effectName, VxData[] vs, IBelriraTexture texture, bool asAlphaBlend = false);

        bool DrawWorldTri(string effectName, VxData[] vs, IBelriraTexture texture, bool asAlphaBlend = false);

        /// <summary>
        /// The params array lets callers pass any number of IEffectParam values, or none.
        /// </summary>
        void DrawWorldModel(BelriraObject obj, Matrix worldMatrix, string effectOverride = null, bool asAlphaBlend = false, params IEffectParam[] parameters);
        
        /// <summary>
        /// Draws using ganged instancing per texture other than blank
        /// </summary>
        void DrawWorldDecal(Vector3 position, Vector2 size, IBelriraTexture texture, IEnumerable<BelriraObjectInstance> geometry,
            Color? hue = null,
            bool ignoreZ = false);
    }
}
