/*
 * Base for fonts that pack glyph bitmaps into shared 512x512 textures. All fonts share one static
 * pixel buffer, a placement cursor starting at (1,1), and the global texture list. FinalizeAny
 * uploads the buffer as a new texture when anything was written, then clears it for the next font.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Assets;

namespace BELRIRA.Core.UI.Fonts
{
    internal abstract class AFont : IFont
    {
        protected const int TEXTURE_STRIDE = 512;
        internal const int PADDING = 1;

        internal static readonly List<BelriraTexture> Textures = new List<BelriraTexture>();

        /// <summary>
        /// The write cursor and row height are shared by every font; starting at 1 leaves a
        /// one-pixel margin.
        /// </summary>
        protected static int TX = 1, TY = 1, TMAXH = 0;
        protected static bool HasTextureData = false;
        protected static readonly uint[] TextureData = new uint[TEXTURE_STRIDE * TEXTURE_STRIDE];
        private static int _FontTextureIdentifier = 100;

        public abstract int Baseline { get; }
        public abstract int LineHeight { get; }

        public bool HasBuiltInOutline { get; set; }

        public abstract string EffectName { get; }
        public abstract bool AlwaysAlphaBlend { get; }

        public abstract ICharacter GetCharacter(char character);

        public int Height { get; set; }

        internal AFont FinalizeFont()
        {
            FinalizeAny();
            return this;
        }

        internal static void FinalizeAny()
        {
            if (HasTextureData)
            {
                GraphicsDevice graphicsDevice = CoreBusServices.Get<CoreKernel>(true).GraphicsDevice;
                // Names run font-100, font-101 and so on across uploads.
                BelriraTexture texture = new BelriraTexture(string.Format("font-{0}", _FontTextureIdentifier++), 0, graphicsDevice, TEXTURE_STRIDE, TEXTURE_STRIDE, TextureData);
                Textures.Add(texture);
            }

            // Cleared even when nothing was uploaded, so every font starts from an empty page.
            System.Array.Clear(TextureData, 0, TextureData.Length);

            TX = 1;
            TY = 1;
            HasTextureData = false;
        }

        internal static void WriteAllTextures()
        {
            for (int j = 0; j < Textures.Count; j++)
            {
                // Writes 0.png, 1.png and so on in the current directory, replacing existing
                // files.
                using (FileStream st = new FileStream($"{j}.png", FileMode.Create))
                {
                    Textures[j].SaveAsPng(st, Textures[j].Width, Textures[j].Height);
                    st.Flush();
                    st.Close();
                }
            }
        }

        protected AFont() { }
    }
}
