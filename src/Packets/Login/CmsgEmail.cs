/*
 * Builds an outgoing message with the email address written through the given encryption instance,
 * followed by the newsletter and testing flags as bools.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Packets.Login
{
    public class CmsgEmail : SendPacket
    {
        internal CmsgEmail(EncryptionInstance encryption
                                   ,string email, bool newsletter
                                   ,bool testing)
        : base(14)
        {
            encryption.EncryptString(_Stream, email);
            _Stream.Write(newsletter);
            _Stream.Write(testing);
        }
    }
}
