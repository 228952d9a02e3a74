/*
 * Parses a level-up flag and four stat maxima, each maximum read as a 7-bit int and narrowed to
 * short.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Gallery
{
    public class SmsgKeepEnter : RecvPacket
    {
        internal readonly bool IsLevelUp;
        internal readonly short StrengthMax;
        internal readonly short DefenseMax;
        internal readonly short AgilityMax;
        internal readonly short InitiativeMax;

        internal SmsgKeepEnter(PacketReader reader)
        {
            IsLevelUp = reader.ReadBool();
            // In the default unchecked context a value above 32767 wraps, so 40000 becomes -25536.
            StrengthMax = (short)reader.Read7BitInt();
            DefenseMax = (short)reader.Read7BitInt();
            AgilityMax = (short)reader.Read7BitInt();
            InitiativeMax = (short)reader.Read7BitInt();
        }
    }
}
