/*
 * Reads a complete-list flag, then marker bytes until a 0 marker. A 2 or 3 switches the target to
 * the account or character list, a 1 reads one AchievementStatus into the current target, and
 * other values are skipped. For example, 2, 1, status, 3, 1, status, 0 yields one account entry
 * and one character entry.
 */
using System.Collections.Generic;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Systems.Achievements;

namespace BELRIRA.Packets
{
    internal class SmsgAchievementUpdate : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly bool IsCompleteList;
        internal readonly List<AchievementStatus> AccountData = new List<AchievementStatus>();
        internal readonly List<AchievementStatus> CharacterData = new List<AchievementStatus>();

        internal SmsgAchievementUpdate(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            IsCompleteList = reader.ReadBool();
            List<AchievementStatus> targetList = null;
            do
            {
                int message = reader.ReadByte();
                switch (message)
                {
                    default:
                        break;
                    case 0: return;
                    case 1:
                        // Without a prior 2 or 3 there is no list to fill, so this logs an error
                        // and goes on to the next marker byte.
                        if (targetList == null)
                        {
                            Tracer.Error("Received achievement data but not sure whether this is account or character data.");
                            continue;
                        }
                        targetList.Add(new AchievementStatus((BELRIRA.Core.IO.IReader)reader, 7));
                        break;
                    case 2: targetList = AccountData; break;
                    case 3: targetList = CharacterData; break;
                }
            }
            while (true);
        }
    }
}
