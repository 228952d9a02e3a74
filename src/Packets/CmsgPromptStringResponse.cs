namespace BELRIRA.Packets
{
    /// <summary>
    /// Sent by the client to answer a prompt input box.
    /// </summary>
    internal class CmsgPromptStringResponse : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgPromptStringResponse(int promptIdentifier, Serial serial, string value)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.PromptStringResponse)
        {
            _Stream.Write(promptIdentifier);
            _Stream.Write((int)serial);
            _Stream.WriteAsciiPrefix(value);
        }
    }
}
