/*
 * Builds an outgoing message whose only payload is the isActualRequest flag, written as a bool.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Gallery
{
    internal class CmsgBankExpandRequest : SendPacket
    {
        internal CmsgBankExpandRequest(bool isActualRequest) : base(136)
        {
            _Stream.Write(isActualRequest);
        }
    }
}
