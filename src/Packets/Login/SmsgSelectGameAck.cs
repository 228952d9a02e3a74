/*
 * Holds two parsers. SmsgSelectGameAllowed reads two bools, first PromptForEmail, then
 * ShowNewsletterSignupButton. SmsgSelectGameAck reads one ushort game ID.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Login
{
    public class SmsgSelectGameAllowed : RecvPacket
    {
        internal readonly bool PromptForEmail;
        internal readonly bool ShowNewsletterSignupButton;

        internal SmsgSelectGameAllowed(PacketReader reader)
        {
            PromptForEmail = reader.ReadBool();
            ShowNewsletterSignupButton = reader.ReadBool();
        }
    }

    public class SmsgSelectGameAck : RecvPacket
    {
        internal readonly ushort GameID;

        internal SmsgSelectGameAck(PacketReader reader)
        {
            GameID = reader.ReadUShort();
        }
    }
}
