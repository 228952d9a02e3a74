namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to inform the client about a forceful connection termination.
    /// </summary>
    public class SmsgKick : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Core.Network.DisconnectReason Reason;
        internal SmsgKick(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            Reason = (BELRIRA.Core.Network.DisconnectReason)reader.ReadShort();
        }
    }
}
