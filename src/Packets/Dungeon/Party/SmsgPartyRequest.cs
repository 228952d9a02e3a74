/*
 * Reads a single int from the incoming packet and keeps it as a Serial.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class SmsgPartyRequest : RecvPacket
    {
        internal readonly Serial Serial;

        internal SmsgPartyRequest(PacketReader reader)
        {
            Serial = (Serial)reader.ReadInt();
        }
    }
}
