/*
 * Holds a glyph's metrics and a list of texture placements, one per style variant, each pointing
 * by index into the texture list given at construction. SetUV appends variants. GetUV returns the
 * first variant that matches bold, outline and underline, ignores italic, and falls back to the
 * first variant added. With no variants set, it returns a null texture and a unit size and UV.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Assets;

namespace BELRIRA.Core.UI.Fonts
{
    public abstract class ACharacter : ICharacter
    {
        protected struct CharUV
        {
            internal readonly bool Bold;
            internal readonly bool CanOutline;
            internal readonly bool CanUnderline;
            internal readonly int TextureIndex;

            internal readonly Vector2 Size;
            internal readonly Vector4 UV;

            internal CharUV(bool isBold, bool canHaveOutline, bool canHaveUnderline, int textureIndex, Vector2 size, Vector4 uv)
            {
                Bold = isBold;
                CanOutline = canHaveOutline;
                CanUnderline = canHaveUnderline;
                TextureIndex = textureIndex;
                Size = size;
                UV = uv;
            }
        }

        /// <summary>
        /// Null until the first SetUV, which always adds an entry, so a non-null list is never
        /// empty.
        /// </summary>
        private List<CharUV> _Styles;

        private readonly IList<BelriraTexture> _Textures;

        public int Width { get; set; }

        public int Height { get; set; }

        public int ExtraWidth { get; set; }

        public virtual int XOffset(bool isItalic)
        {
            return 0;
        }

        public virtual int YOffset()
        {
            return 0;
        }

        public ACharacter(IList<BelriraTexture> textureCollection)
        {
            // The list is stored by reference, so texture indexes resolve against its contents at
            // lookup time.
            _Textures = textureCollection;
        }

        public void GetUV(bool isBold, bool isItalic, bool isOutlined, bool isUnderlined, out BelriraTexture t,
            out Vector2 size, out Vector4 uv)
        {
            if (_Styles == null)
            {
                t = null;
                size = Vector2.One;
                uv = Vector4.One;
                return;
            }
            foreach (CharUV s in _Styles)
            {
                // A duplicate variant never replaces an earlier one, because the first match wins.
                if (s.Bold == isBold && s.CanOutline == isOutlined && s.CanUnderline == isUnderlined)
                {
                    t = _Textures[s.TextureIndex];
                    size = s.Size;
                    uv = s.UV;
                    return;
                }
            }
            // Example: a bold request on a glyph that has only a regular variant gets the regular
            // one.
            t = _Textures[_Styles[0].TextureIndex];
            size = _Styles[0].Size;
            uv = _Styles[0].UV;
        }

        public void SetUV(bool isBold, bool canHaveOutline, bool canHaveUnderline, int t, Vector2 size, Vector4 uv)
        {
            if (_Styles == null) _Styles = new List<CharUV>();
            _Styles.Add(new CharUV(isBold, canHaveOutline, canHaveUnderline, t, size, uv));
        }
    }
}
