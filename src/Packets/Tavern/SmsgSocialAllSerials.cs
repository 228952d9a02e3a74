/*
 * Parses a ushort count and then that many Serials, each read from an int. The count caps the list
 * at 65535 entries, and a count of zero gives an empty array.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Tavern
{
    public class SmsgSocialAllSerials : RecvPacket
    {
        internal readonly Serial[] Serials;

        internal SmsgSocialAllSerials(PacketReader reader)
        {
            int count = reader.ReadUShort();
            Serials = new Serial[count];
            for (int i = 0; i < count; i++)
            {
                Serials[i] = (Serial)reader.ReadInt();
            }
        }
    }
}
