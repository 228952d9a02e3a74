/*
 * Describes a per-game record category in a compact binary form. Deserialize and Serialize use one
 * field sequence: game ID, order index, type, maximum count, name, description, then an
 * achievement ID count followed by that many IDs. The constructor normalizes the ID list, and
 * IsAllAchievements and HashCode rely on that.
 */
using System;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Systems.Social.Records
{
    internal class RecordDefinition
    {
        internal const int NoMaxCount = 0x3FFF;

        internal readonly int GameID;
        internal readonly int OrderIndex;
        internal readonly ERecordType RecordType;
        internal readonly int MaxRecordCount;
        internal readonly string Name;
        internal readonly string Description;
        internal readonly uint[] AchievementApiID;

        /// <summary>
        /// A zero count leaves the array null, which the constructor turns into an empty array.
        /// </summary>
        internal static RecordDefinition Deserialize(IReader reader, int version)
        {
            int gameID = reader.Read7BitInt();
            int orderIndex = reader.Read7BitInt();
            ERecordType recordType = (ERecordType)reader.Read7BitInt();
            int maxRecordEntries = reader.Read7BitInt();
            string name = reader.ReadAsciiPrefix();
            string desc = reader.ReadAsciiPrefix();
            int achievtIDLength = reader.Read7BitInt();

            uint[] achievtID = null;
            if (achievtIDLength > 0)
            {
                achievtID = new uint[achievtIDLength];
                for (int a = 0; a < achievtIDLength; a++)
                    achievtID[a] = reader.ReadUInt();
            }

            return new RecordDefinition(gameID, orderIndex, recordType, maxRecordEntries, name, desc, achievtID);
        }

        /// <summary>
        /// An empty ID list counts as all achievements; the constructor never leaves the field
        /// null.
        /// </summary>
        internal bool IsAllAchievements { get { return AchievementApiID.Length == 0 || AchievementApiID == null; } }
        /// <summary>
        /// HasFlag treats RecordType as flags, so this is true whenever the SpeedRun bit is set,
        /// even alongside other bits.
        /// </summary>
        internal bool IsSpeedRun { get { return RecordType.HasFlag(ERecordType.SpeedRun); } }

        /// <summary>
        /// XORs GameID with every achievement ID, so order does not matter and an ID listed twice
        /// cancels itself. For example, GameID 1 with IDs 6 and 3 gives 1^6=7, then 7^3=4.
        /// </summary>
        internal uint HashCode
        {
            get
            {
                uint hash = (uint)GameID;
                for (int a = 0; AchievementApiID != null && a < AchievementApiID.Length; a++)
                    hash ^= AchievementApiID[a];
                return hash;
            }
        }

        internal RecordDefinition(int gameID, int orderIndex, ERecordType recordType, int maxRecordCount, string name, string description, params uint[] achievementApiIDs)
        {
            GameID = gameID;
            OrderIndex = orderIndex;

            if (achievementApiIDs == null || achievementApiIDs.Length == 0)
                this.AchievementApiID = new uint[0];
            else
                this.AchievementApiID = achievementApiIDs;

            MaxRecordCount = maxRecordCount;

            RecordType = recordType;
            Name = name;
            Description = description;
        }

        internal void Serialize(IWriter writer)
        {
            writer.Write7BitInt(GameID);
            writer.Write7BitInt(OrderIndex);
            writer.Write7BitInt((int)RecordType);
            writer.Write7BitInt(MaxRecordCount);
            writer.WriteAsciiPrefix(Name);
            writer.WriteAsciiPrefix(Description);

            if (AchievementApiID == null)
            {
                writer.Write7BitInt(0);
                return;
            }

            // The count is written before the IDs so that Deserialize knows how many uints to
            // read.
            writer.Write7BitInt(AchievementApiID.Length);
            for (int a = 0; a < AchievementApiID.Length; a++)
                writer.Write(AchievementApiID[a]);
        }
    }
}
