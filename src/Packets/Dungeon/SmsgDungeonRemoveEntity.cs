/*
 * Reads one int and keeps it as a plain int rather than casting it to Serial.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonRemoveEntity : RecvPacket
    {
        internal readonly int GUID;

        internal SmsgDungeonRemoveEntity(PacketReader reader)
        {
            GUID = reader.ReadInt();
        }
    }
}
