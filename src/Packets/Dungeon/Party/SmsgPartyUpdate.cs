/*
 * Reads a byte member count and then that many int serials, so a party holds at most 255 members.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class SmsgPartyUpdate : RecvPacket
    {
        internal readonly byte Count;
        internal readonly Serial[] Members;

        internal SmsgPartyUpdate(PacketReader reader)
        {
            Count = reader.ReadByte();

            // A count of 0 leaves Members null rather than an empty array, so callers must check
            // for null before iterating.
            if(Count == 0)
            {
                Members = null;
                return;
            }

            Members = new Serial[Count];
            for(int i= 0; i < Count; ++i)
            {
                Members[i] = (Serial)reader.ReadInt();
            }

            return;
        }
    }
}
