using BELRIRA.Core.Network.IO;
using BELRIRA.Client.Modes.Dungeon.Actions;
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
