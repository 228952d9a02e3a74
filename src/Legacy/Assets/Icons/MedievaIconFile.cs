/*
 * Maps icon sheet ids to texture paths. CSV rows name a sheet by a short code,
 * GetEnumFromShortPath turns that code into an integer id, and later GetFullPathFromEnum turns the
 * id into a relative texture path. The ids are grouped by tens: 0 to 2 for item sheets, 10 to 15
 * for status icons, 20 and up for shared sheets.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Assets.Icons
{
    internal static class MedievaIconFile
    {
        public const int FileDefault              =  0;
        public const int FileYserbius             =  1;
        public const int FileTwinion              =  2;
        public const int FileYsStatus0            = 10;
        public const int FileYsStatus1            = 11;
        public const int FileYsStatus2            = 12;
        public const int FileYsStatus3            = 13;
        public const int FileYsStatus4            = 14;
        public const int FileYsStatus5            = 15;
        public const int File7SoulsSheet0         = 20;
        public const int File7SoulsSheet1         = 21;
        public const int FilePets                 = 30;

        /// <summary>
        /// Only four short codes are known: "Ys" gives 1, "Tw" gives 2, "7s-0" gives 20 and "7s-1"
        /// gives 21. Any other text, including an empty string, throws, so the default, status and
        /// pets ids can't be reached from CSV.
        /// </summary>
        internal
        static int GetEnumFromShortPath(string value)
        {
            switch(value)
            {
                case "Ys":    return FileYserbius;
                case "Tw":    return FileTwinion;
                case "7s-0":  return File7SoulsSheet0;
                case "7s-1":  return File7SoulsSheet1;
            }
            throw new Exception("MedievaIconFile: no icon file with name '"+value+"'.");
        }

        /// <summary>
        /// Returns backslash-separated relative paths. Any id outside the listed cases throws, for
        /// example 3 or 16.
        /// </summary>
        internal
        static string GetFullPathFromEnum(int value)
        {
            switch(value)
            {
                case  0:  return @"Common\Textures\items.png";
                case  1:  return @"Yserbius\Textures\items.png";
                case  2:  return @"Twinion\Textures\items.png";
                case 10:  return @"Yserbius\Textures\Ui\status-icon-00.png";
                case 11:  return @"Yserbius\Textures\Ui\status-icon-01.png";
                case 12:  return @"Yserbius\Textures\Ui\status-icon-02.png";
                case 13:  return @"Yserbius\Textures\Ui\status-icon-03.png";
                case 14:  return @"Yserbius\Textures\Ui\status-icon-04.png";
                case 15:  return @"Yserbius\Textures\Ui\status-icon-05.png";
                case 20:  return @"Common\Textures\7soul-icon-sheet-0.png";
                case 21:  return @"Common\Textures\7soul-icon-sheet-1.png";
                case 30:  return @"Common\Textures\7soul-icon-sheet-0.png";
            }
            throw new Exception(string.Format("MedievaItemData: no icon file with name '{0}'.", value));
        }
    }
}
