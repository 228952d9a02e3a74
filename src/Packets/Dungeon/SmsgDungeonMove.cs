/*
 * Reads an int serial, then passes the same reader to SerialWithPosition, which reads the position
 * fields that follow.
 */
using BELRIRA.Core;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonMove : RecvPacket
    {
        internal readonly SerialWithPosition MoveData;

        internal SmsgDungeonMove(PacketReader reader)
        {
            MoveData = new SerialWithPosition((Serial)reader.ReadInt(), reader);
        }
    }
}
