namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to inform the player about chat activity.
    /// </summary>
    public class SmsgMessage : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Legacy.Assets.Constants.EMessageType MsgType;
        internal readonly string Sender;
        internal readonly string Message;
        internal readonly sbyte ClassColorOverride;
        internal SmsgMessage(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            MsgType = (BELRIRA.Legacy.Assets.Constants.EMessageType)reader.Read7BitInt();
            Sender = reader.ReadAsciiPrefix();
            Message = reader.ReadAsciiPrefix();
            //if -1, is invalid for use so ignore
            ClassColorOverride = reader.ReadSByte();
        }
    }
}
