/*
 * The constructor reads no bytes from the reader, just like the death packet.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonExit : RecvPacket
    {
        internal SmsgDungeonExit(PacketReader reader)
        {
        }
    }
}
