/*
 * Parses an incoming message whose only payload is one int, stored in RequestIndex.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonAutomapDataRequest : RecvPacket
    {
        internal readonly int RequestIndex;

        internal SmsgDungeonAutomapDataRequest(PacketReader reader)
        {
            RequestIndex = reader.ReadInt();
        }
    }
}
