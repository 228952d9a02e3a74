/*
 * Reads the containing serial, the item serial and an added flag. A 7-bit slot follows only when
 * the item was added.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Entities
{
    internal class SmsgEntityContentsChanged : RecvPacket
    {
        internal readonly Serial ContainingSerial;
        internal readonly Serial ItemSerial;
        internal readonly bool WasAdded;
        internal readonly int NewSlot;

        internal SmsgEntityContentsChanged(PacketReader reader)
        {
            ContainingSerial = (Serial)reader.ReadInt();
            ItemSerial = (Serial)reader.ReadInt();
            WasAdded = reader.ReadBool();
            // For a removal NewSlot stays 0, which looks like a real slot, so check WasAdded
            // before using it.
            if (WasAdded)
                NewSlot = reader.Read7BitInt();
        }
    }
}
