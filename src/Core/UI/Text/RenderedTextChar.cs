/*
 * Holds the ready-to-draw data for one character of styled text: its position, texture region,
 * size, color, flag bits and optional italic skew. One constructor copies data the caller has
 * already resolved. The other resolves it from a character element and the current style by asking
 * the style's font for the character's texture coordinates. All fields are readonly, so a value is
 * fixed once it is built.
 */
using System;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.UI.Text.Html.Elements;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text
{
    /// <summary>
    /// This class contain all data necessary for a PixelFont character render.
    /// </summary>
    public readonly struct RenderedTextChar
    {
        /// <summary>
        /// Fraction of the vertical distance used to shear italic glyphs; see the skew computation
        /// in the style-based constructor.
        /// </summary>
        internal static float SkewAmount => 0.3333f;

        readonly IFont _Font;

        internal readonly char Char;
        internal readonly Vector2 Position;
        internal readonly BelriraTexture Texture;
        internal readonly Vector2 Size;
        internal readonly Vector4 UV;
        internal readonly Color Hue;
        internal readonly Vector4 Data;
        internal readonly Vector4? Skew;
        internal readonly float CharWidth;
        internal readonly float CharHeight;

        /// <summary>
        /// Without a font, falls back to the sprite effect and no forced alpha blending.
        /// </summary>
        internal string EffectName => _Font?.EffectName ?? "sprite";
        internal bool AsAlphaBlend => _Font?.AlwaysAlphaBlend ?? false;
        internal float Scale => 1;

        /// <summary>
        /// Creates a new RenderedTextChar instance from already resolved display data.
        /// </summary>
        /// <param name="font">Font of the character</param>
        /// <param name="position">Position of the character in the UI</param>
        /// <param name="t">Texture holding the character</param>
        /// <param name="size">Size of the character</param>
        /// <param name="uv">Texture coordinates of the character</param>
        /// <param name="hue">Character color</param>
        /// <param name="outline">Indicates if the character is drawn with an outline</param>
        /// <param name="underline">Indicates if the character is underlined</param>
        /// <param name="chWidth">Width of the character</param>
        /// <param name="lineHeight">Height of the line containing the character</param>
        internal RenderedTextChar(IFont font, Vector2 position, BelriraTexture t, Vector2 size, Vector4 uv, Color hue, bool outline, bool underline, float chWidth, float lineHeight)
        {
            // No source character is known here, so Char is set to the null character and no
            // italic skew is applied.
            _Font = font;
            Char = '\0';
            Position = position;
            Texture = t;
            Size = size;
            UV = uv;
            Hue = hue;

            // Only the Z component is used, as a bit set: outline adds 1 and underline adds 2, so
            // an outlined, underlined character stores 3.
            Data = new Vector4(0, 0, (outline ? 1 : 0) + (underline ? 2 : 0), 0);
            CharWidth = chWidth;
            CharHeight = lineHeight;
            Skew = null;
        }

        /// <summary>
        /// Creates a new RenderedTextChar instance.
        /// </summary>
        /// <param name="position">Position of the character in the UI</param>
        /// <param name="e">The character element</param>
        /// <param name="style">Current character style</param>
        /// <param name="asAlphaBlend">Alpha blend flag</param>
        internal RenderedTextChar(Vector2 position, CharacterElement e, StyleState style, bool asAlphaBlend)
        {
            // style.Font is dereferenced just below to fetch the glyph, so the style must carry a
            // font.
            _Font = style.Font;
            Char = e.Character;

            // Get character display data
            _Font.GetCharacter(e.Character).GetUV(
                style.IsBold, false, style.DrawOutline, style.IsUnderlined,
                out var t, out var size, out var uv);

            Position = position;
            Texture = t;
            Size = size;
            UV = uv;
            Hue = style.Color;

            Data = new Vector4(0, 0, (style.DrawOutline ? 1 : 0) + (style.IsUnderlined ? 2 : 0), 0);
            CharWidth = e.Width;
            CharHeight = e.LineHeight;

            if (style.IsItalic)
            {
                // The top offset scales with the height above the baseline and the bottom one with
                // the depth below it, with opposite signs; for a baseline of 12 and a glyph height
                // of 15, h1 is about 4 and h2 about -1.
                var h1 = _Font.Baseline * SkewAmount;
                var h2 = -(size.Y - _Font.Baseline) * SkewAmount;
                Skew = new Vector4(0, h1, 0, h2);
            }
            else
            {
                Skew = null;
            }
        }

        /// <summary>
        /// Debug data
        /// </summary>
        public override string ToString() => $"'{Char}' @ {Position}";
    }

    class RenderedTextCharList
    {
    }
}
