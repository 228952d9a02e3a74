namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to request playing a 3D sound effect while considering the player character's position.
    /// </summary>
    public class SmsgPlaySound : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Legacy.Assets.Constants.ELegacySound SoundEffect;

        internal SmsgPlaySound(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            SoundEffect = (BELRIRA.Legacy.Assets.Constants.ELegacySound)reader.Read7BitInt();
        }
    }
}
