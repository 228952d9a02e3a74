/*
 * Reads a 7-bit message type from the front of the packet and keeps the reader positioned just
 * after it, so a handler can parse the rest according to that type.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.DevKit;

namespace BELRIRA.Packets.DevKit
{
    internal class SmsgDevKit : RecvPacket
    {
        internal readonly EDevKitMsgs MsgType;
        internal readonly PacketReader Reader;

        internal SmsgDevKit(PacketReader reader)
        {
            MsgType = (EDevKitMsgs)reader.Read7BitInt();
            Reader = reader;
        }
    }
}
