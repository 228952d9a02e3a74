namespace BELRIRA.Packets
{
    /// <summary>
    /// Sent by the client to inform the server about chat activity.
    /// </summary>
    public class CmsgMessage : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgMessage(BELRIRA.Legacy.Assets.Constants.EMessageType chatType, string recipient, string message)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.Message)
        {
            _Stream.Write7BitInt((int)chatType);
            _Stream.WriteAsciiPrefix(recipient ?? string.Empty);
            _Stream.WriteAsciiPrefix(message);
        }
    }
}
