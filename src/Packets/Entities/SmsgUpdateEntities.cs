/*
 * Reads nothing in its constructor. It passes the reader on so a handler can parse the entity
 * updates.
 */
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    public class SmsgUpdateEntities : RecvPacket
    {
        internal readonly IReader Reader;

        internal SmsgUpdateEntities(PacketReader reader)
        {
            Reader = reader;
        }
    }
}
