/*
 * Builds nine-slice source rectangles for resizable frames, and gives the UV rectangle of a
 * portrait.
 */
using BELRIRA;
using BELRIRA.Core.IO;
using Microsoft.Xna.Framework;

namespace BELRIRA.Legacy.Assets.Constants
{
    internal static class UVs
    {
        /// <summary>
        /// Gives nine rectangles in row-major order, from top-left to bottom-right, cut from the
        /// 32-pixel cell at (x,y). Columns run from x+1 to 8, 8 to 24 and 24 to 31, and rows use
        /// the same offsets. With x=0, the centre slice is (8,8,24,24).
        /// </summary>
        internal
        static Vector4[] ResizeableEmphasis(int x, int y)
        {
            return new Vector4[]{ new Vector4(x+1, y+1, x+ 8, y+ 8),
                                  new Vector4(x+8, y+1, x+24, y+ 8),
                                  new Vector4(x+24,y+1, x+31, y+ 8),
  
                                  new Vector4(x+1, y+8, x+ 8, y+24),
                                  new Vector4(x+8, y+8, x+24, y+24),
                                  new Vector4(x+24,y+8, x+31, y+24),
  
                                  new Vector4(x+1, y+24,x+ 8, y+31),
                                  new Vector4(x+8, y+24,x+24, y+31),
                                  new Vector4(x+24,y+24,x+31, y+31)};   }

        /// <summary>
        /// Returns exactly the same slice layout as ResizeableEmphasis, taken from whatever cell
        /// origin is passed.
        /// </summary>
        internal
        static Vector4[] ResizeableTooltipBg(int x, int y)
        {
            return new Vector4[]{ new Vector4(x+1, y+1, x+ 8, y+ 8),
                                  new Vector4(x+8, y+1, x+24, y+ 8),
                                  new Vector4(x+24,y+1, x+31, y+ 8),
  
                                  new Vector4(x+1, y+8, x+ 8, y+24),
                                  new Vector4(x+8, y+8, x+24, y+24),
                                  new Vector4(x+24,y+8, x+31, y+24),
  
                                  new Vector4(x+1, y+24,x+ 8, y+31),
                                  new Vector4(x+8, y+24,x+24, y+31),
                                  new Vector4(x+24,y+24,x+31, y+31)};   }

        /// <summary>
        /// Unlike the pixel slices, these values lie between 0 and 1.
        /// </summary>
        internal
        static readonly Vector4  Portrait = new Vector4(0.03125f, 0.000f, 0.81250f, 0.95652175f );

    }

}
