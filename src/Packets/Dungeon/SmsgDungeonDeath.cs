/*
 * The constructor reads no bytes, so the packet conveys meaning only through its type.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities.Twinion;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonDeath : RecvPacket
    {
        internal SmsgDungeonDeath(PacketReader reader)
        {
        }
    }
}
