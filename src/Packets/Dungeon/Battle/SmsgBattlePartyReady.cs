/*
 * Reads a flee flag and then a marker-terminated list of ready entries, collecting them into an
 * array.
 */
using System.Collections.Generic;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class SmsgBattlePartyReady : RecvPacket
    {
        internal readonly bool FleeAllowed;
        internal readonly BattleReadyData[] Data;

        internal SmsgBattlePartyReady(PacketReader reader)
        {
            FleeAllowed = reader.ReadBool();

            List<BattleReadyData> data = new List<BattleReadyData>();
            // Each entry starts with a marker byte: 1 means an entry follows, and any other value
            // ends the list and is consumed. An entry is an int serial, a byte and a ushort, so a
            // first marker of 0 gives an empty array.
            while(reader.ReadByte() == 1)
            {
                data.Add(new BattleReadyData((Serial)reader.ReadInt(), reader.ReadByte(), reader.ReadUShort()));
            }

            Data = data.ToArray();

            return;
        }
    }
}
