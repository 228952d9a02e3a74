/*
 * Reads a one-byte ack code, and a body follows only on success.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Entities
{
    public class SmsgItemSellAck : RecvPacket
    {
        internal readonly EItemBuySellAckCode AckCode;
        internal readonly int Gold;
        internal readonly Serial SoldItemSerial = (Serial)0;


        internal SmsgItemSellAck(PacketReader reader)
        {
            AckCode = (EItemBuySellAckCode)reader.ReadByte();
            // Only code 0 has a body: serial first, then gold, the reverse of the buy ack. Any
            // other code leaves both at 0.
            if (AckCode == 0)
            {
                SoldItemSerial = (Serial)reader.ReadInt();
                Gold = reader.ReadInt();
            }
        }
    }
}
