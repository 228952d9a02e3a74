/*
 * Reads the target serial, then the response as a fixed two-byte short. The pickup ack reads its
 * response as a 7-bit int instead.
 */
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Entities
{
    public class SmsgItemDropAck : RecvPacket
    {
        internal readonly Serial TargetSerial;
        internal readonly EItemPickupResponse Response;

        internal SmsgItemDropAck(PacketReader reader)
        {
            TargetSerial = (Serial)reader.ReadInt();
            Response = (EItemPickupResponse)reader.ReadShort();
        }
    }
}
