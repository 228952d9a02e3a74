/*
 * Outgoing packet with id 26 and no body written after the base constructor.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Account
{
    internal class CmsgAccountDataRequest : SendPacket
    {
        internal CmsgAccountDataRequest()
            : base(26)
        {
        }
    }
}
