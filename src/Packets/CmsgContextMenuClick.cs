namespace BELRIRA.Packets
{
    /// <summary>
    /// Sent by the client to acknowledge a context menu selection.
    /// </summary>
    internal class CmsgContextMenuClick : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgContextMenuClick(int menuIdentifier, Serial serial, int index)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.ContextMenuAcknowledgement)
        {
            _Stream.Write(menuIdentifier);
            _Stream.Write((int)serial);
            _Stream.Write7BitInt(index);
        }
    }
}
