/*
 * Holds one character appearance row read from CSV: a gender and class byte and six face bytes,
 * all filled in the constructor.
 */
using BELRIRA.Core;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Assets.OriginalGame
{
    public class QuarizaRogueAppearance
    {
        public byte   Gender;
        public byte   Class;
        public byte   Face0;
        public byte   Face1;
        public byte   Face2;
        public byte   Face3;
        public byte   Face4;
        public byte   Face5;

        public QuarizaRogueAppearance(CsvReaderEx csv)
        {
            // The columns are named "Sex" and "Guild" but stored as Gender and Class.
            Gender = csv.GetByte("Sex",0);
            Class  = csv.GetByte("Guild",0);
            Face0  = csv.GetByte("Face0",0);
            Face1  = csv.GetByte("Face1",0);
            Face2  = csv.GetByte("Face2",0);
            Face3  = csv.GetByte("Face3",0);
            Face4  = csv.GetByte("Face4",0);
            Face5  = csv.GetByte("Face5",0);
        }
    }
}
