/*
 * Reads the container serial, a 7-bit slot count and that many int serials into Slots. Count is
 * the array length, so a count of 0 gives an empty array.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    internal class SmsgItemContentsAck : RecvPacket
    {
        internal readonly Serial ContainerSerial;
        internal readonly Serial[] Slots;

        internal int Count { get { return Slots.Length; } }

        internal SmsgItemContentsAck(PacketReader reader)
        {
            ContainerSerial = (Serial)reader.ReadInt();

            int slotCount = reader.Read7BitInt();

            Slots = new Serial[slotCount];

            for (int i = 0; i < slotCount; ++i)
            {
                Slots[i] = (Serial)reader.ReadInt();
            }
        }
    }
}
