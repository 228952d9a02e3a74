/*
 * Sends the player's AFK state as a single bool after the message type.
 */
namespace BELRIRA.Packets
{
    internal class CmsgAfkUpdate : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgAfkUpdate(bool isAfk)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.AfkStatusUpdate)
        {
            _Stream.Write(isAfk);
        }
    }
}
