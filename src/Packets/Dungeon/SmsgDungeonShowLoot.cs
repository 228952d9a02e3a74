/*
 * Parses an incoming message whose only payload is one byte. The cast to ELootType accepts any
 * byte value, whether or not the enum names it.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonShowLoot : RecvPacket
    {
        internal readonly ELootType LootType;

        internal SmsgDungeonShowLoot(PacketReader reader)
        {
            LootType = (ELootType)reader.ReadByte();
        }
    }
}
