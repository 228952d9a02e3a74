/*
 * Sends a speed-run data request that carries no payload beyond the message type.
 */
namespace BELRIRA.Packets
{
    internal class CmsgSpeedRunDataRequest : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgSpeedRunDataRequest()
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.SpeedRunDataRequest)
        {

        }
    }
}
