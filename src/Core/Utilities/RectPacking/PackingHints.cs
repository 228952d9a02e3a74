/*
 * Hints for the rectangle packer; each TryBy bit enables one ordering for the packer to try, and
 * the presets combine them.
 */
using System;

namespace BELRIRA.Core.Utilities.RectPacking
{
    [Flags]
    public enum PackingHints
    {
        TryByArea = 0x0001,
        TryByPerimeter = 0x0002,
        TryByBiggerSide = 0x0004,
        TryByWidth = 0x0008,
        TryByHeight = 0x0010,
        TryByPathologicalMultiplier = 0x0020,

        /// <summary>
        /// FindBest sets all six TryBy bits, 0x003F.
        /// </summary>
        FindBest = TryByArea | TryByBiggerSide | TryByHeight | TryByPathologicalMultiplier | TryByPerimeter | TryByWidth,

        /// <summary>
        /// UnusualSizes = 0x02 | 0x04 | 0x20 = 0x26.
        /// </summary>
        UnusualSizes = TryByPerimeter | TryByBiggerSide | TryByPathologicalMultiplier,
        /// <summary>
        /// MostlySquared = 0x01 | 0x04 | 0x08 | 0x10 = 0x1D.
        /// </summary>
        MostlySquared = TryByArea | TryByBiggerSide | TryByWidth | TryByHeight
    }

}
