/*
 * Builds an outgoing message whose payload is this side's asymmetric public key, written by the
 * encryption instance.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Packets.Login
{
    public class CmsgEncryptionRequest : SendPacket
    {
        internal CmsgEncryptionRequest(EncryptionInstance encryption) : base(2)
        {
            encryption.WriteMyAsymmetricPublicKey(_Stream);
        }
    }
}
