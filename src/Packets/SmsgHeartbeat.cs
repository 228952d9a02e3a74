using System;

namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to evaluate network health.
    /// </summary>
    public class SmsgHeartbeat : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly DateTime OriginTime;
        internal SmsgHeartbeat(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            long ticks = reader.ReadLong();
            OriginTime = new DateTime(ticks);
        }
    }
}
