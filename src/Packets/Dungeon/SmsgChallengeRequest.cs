/*
 * Parses an incoming message whose only payload is one Serial, read from an int into the read-only
 * Serial field.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgChallengeRequest : RecvPacket
    {
        internal readonly Serial Serial;

        internal SmsgChallengeRequest(PacketReader reader)
        {
            Serial = (Serial)reader.ReadInt();
        }
    }
}
