/*
 * Holds one row of a level progression table, read column by column from a CSV reader when the
 * object is built. It has experience, ability points, dexterity, mana and health base and random
 * values, skill and spell points, and two spell fields.
 */
using BELRIRA.Core;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Assets.OriginalGame
{
    public class QuarizaProgLevel
    {
        public int ExpNext;
        public byte AbiPts;
        public byte Dex_Base;
        public byte Dex_Rnd;
        public ushort MP_Base;
        public ushort MP_Rnd;
        public ushort HP_Base;
        public ushort HP_Rnd;
        public byte SkPts;
        public byte Skill;
        public byte SpPts;
        public byte Spell0;
        public byte Spell1;

        public QuarizaProgLevel(CsvReaderEx csv)
        {
            ExpNext  = csv.GetInt  ("Exp",     0);
            AbiPts   = csv.GetByte ("AbiPts",  0);
            Dex_Base = csv.GetByte ("Dex_Base",0);
            Dex_Rnd  = csv.GetByte ("Dex_Rnd", 0);
            // MP_Base and MP_Rnd are read with GetByte, so they only take values 0 to 255 even
            // though the fields are ushort; the health columns are read as full ushorts.
            MP_Base  = csv.GetByte ("MP_Base", 0);
            MP_Rnd   = csv.GetByte ("MP_Rnd",  0);
            HP_Base  = csv.GetUshort("HP_Base",0);
            HP_Rnd   = csv.GetUshort("HP_Rnd", 0);
            SkPts    = csv.GetByte ("SkPts",   0);
            Skill    = csv.GetByte ("Skill",   0);
            SpPts    = csv.GetByte ("SpPts",   0);
            Spell0   = csv.GetByte ("Spell0",  0);
            Spell1   = csv.GetByte ("Spell1",  0);
        }
    }
}
