/*
 * Reads a single ushort reason code and stores it without interpreting it.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonMoveDeny : RecvPacket
    {
        internal readonly ushort DenyReason;

        internal SmsgDungeonMoveDeny(PacketReader reader)
        {
            DenyReason = reader.ReadUShort();
        }
    }
}
