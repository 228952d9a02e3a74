using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Client.Modes.Dungeon.Actions;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Leaders;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonExit : RecvPacket
    {
        internal SmsgDungeonExit(PacketReader reader)
        {
        }
    }
}
