namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to request displaying a prompt input box.
    /// </summary>
    public class SmsgShowPromptString : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Core.Data.PromptString Prompt;
        internal SmsgShowPromptString(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            Prompt = new BELRIRA.Core.Data.PromptString(reader);
        }
    }
}
