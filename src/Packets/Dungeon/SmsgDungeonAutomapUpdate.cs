/*
 * Parses an incoming message whose only payload is one byte, stored in PacketType. The
 * AUTOMAP_UPDATE constant defines the value 1 for that byte.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Dungeon
{
    internal class SmsgDungeonAutomapUpdate : RecvPacket
    {
        internal const byte AUTOMAP_UPDATE = 1;

        internal readonly byte PacketType;

        internal SmsgDungeonAutomapUpdate(PacketReader reader)
        {
            PacketType = reader.ReadByte();
        }
    }
}
