namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server with rudimentary response on ping time.
    /// </summary>
    public class SmsgPing : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly int Ping;
        internal SmsgPing(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            Ping = reader.ReadInt();
        }
    }
}
