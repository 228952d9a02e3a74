/*
 * Reads the serial, then a response sent as a 7-bit int and narrowed to short before the enum
 * cast, then the amount as a 7-bit int.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Entities
{
    public class SmsgItemPickupAck : RecvPacket
    {
        internal readonly Serial Serial;
        internal readonly EItemPickupResponse Response;
        internal readonly int Amount;

        internal SmsgItemPickupAck(PacketReader reader)
        {
            Serial = (Serial)reader.ReadInt();
            Response = (EItemPickupResponse)(short)reader.Read7BitInt();
            Amount = reader.Read7BitInt();
        }
    }
}
