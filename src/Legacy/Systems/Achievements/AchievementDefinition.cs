/*
 * Holds one achievement's fixed data and decodes its trigger values, either as a bitfield list or
 * as a single number.
 */
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Legacy.Systems.Achievements
{
    internal class AchievementDefinition
    {
        internal uint ApiID;
        internal readonly string ApiName;
        internal readonly int GameID;
        internal readonly EAchievementCriteria Criteria;
        internal readonly EAchievementVarType VarType;
        internal readonly string Name;
        internal readonly string Description;
        internal readonly string IconUnlocked;
        internal readonly string IconLocked;
        internal readonly string Trigger;
        internal readonly int TriggerValue;
        internal readonly int[] TriggerFlags;      
        internal readonly int Points;

        internal AchievementDefinition(string nameApi, int gameID, EAchievementCriteria criteria, EAchievementVarType varType, string nameDisplay, string description, int points,
            string iconUnlocked, string iconLocked, string trigger, params int[] values)
        {
            // ApiID is the CRC32 checksum of the API name, so renaming an achievement changes its
            // ID.
            ApiID = CRC32.ComputeChecksum(nameApi);
            ApiName = nameApi;
            GameID = gameID;
            Criteria = criteria;
            VarType = varType;
            Name = nameDisplay;
            Description = description;
            Points = points;
            IconUnlocked = iconUnlocked;
            IconLocked = iconLocked;
            Trigger = trigger;

            // Bitfield achievements keep the whole values array as TriggerFlags and leave
            // TriggerValue at 0.
            if (VarType == EAchievementVarType.AsBitfield)
            {
                TriggerValue = 0;
                TriggerFlags = values;
            }
            else
            {
                // Other kinds expect exactly one value. With none or several, a warning is logged,
                // TriggerValue takes the first value or 0, and the extras are dropped; for
                // example, values 5 and 7 give TriggerValue 5.
                if (values.Length == 1)
                {
                    TriggerValue = values[0];
                    TriggerFlags = null;
                }
                else
                {
                    Tracer.Warn("AchievementDefinition for " + ApiName + " is not bitfield but has multiple required values.");
                    TriggerValue = values.Length > 0 ? values[0] : 0;
                    TriggerFlags = null;
                }
            }
        }
    }
}
