/*
 * Gives the screen positions of the seven slots on the equipment sheet.
 */
using BELRIRA;
using BELRIRA.Core.IO;
using Microsoft.Xna.Framework;

namespace BELRIRA.Legacy.Assets.Constants
{
    internal static class DisplayConstants
    {
        internal 
        static Point[] EquipSheetPts
        {
            // A new array is built on every read, so a caller can change its copy without
            // affecting other callers.
            get { return new Point[] { new Point(208,47), new Point(268,47),
                                              new Point(207,77), new Point(271,77),
                                              new Point(203,108), new Point(273,108),
                                              new Point(237,113), }; }
        }
    }
}
