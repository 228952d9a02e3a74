/*
 * Reads a one-byte ack code, and a body follows only on success.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Entities
{
    public class SmsgItemBuyAck : RecvPacket
    {
        internal readonly EItemBuySellAckCode AckCode;
        internal readonly int Gold;
        internal readonly Serial Serial = (Serial)0;

        internal SmsgItemBuyAck(PacketReader reader)
        {
            AckCode = (EItemBuySellAckCode)reader.ReadByte();
            // Only code 0 carries gold and then serial. Any other code leaves Gold at 0 and Serial
            // at 0. The order is the reverse of the sell ack.
            if (AckCode == 0)
            {
                Gold = reader.ReadInt();

                Serial = (Serial)reader.ReadInt();
            }
        }
    }
}
