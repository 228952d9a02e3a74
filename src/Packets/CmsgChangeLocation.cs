namespace BELRIRA.Packets
{
    /// <summary>
    /// Sent by the client to inform the server to transition into another game state.
    /// </summary>
    public class CmsgChangeLocation : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgChangeLocation(BELRIRA.Legacy.Assets.Constants.EGameMode location)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.ChangeLocation)
        {
            _Stream.Write((ushort)location);
        }
    }
}
