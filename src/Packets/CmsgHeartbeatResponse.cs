/*
 * Echoes a time back as its Ticks count, the same long that SmsgHeartbeat reads into OriginTime,
 * so the value round-trips unchanged.
 */
using System;

namespace BELRIRA.Packets
{
    public class CmsgHeartbeatResponse : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgHeartbeatResponse(DateTime originTime)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.HeartbeatResponse)
        {
            long ticks = originTime.Ticks;
            _Stream.Write(ticks);
        }
    }
}
