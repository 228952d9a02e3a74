/*
 * Outgoing packet 326 with no body.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class CmsgPartyLeave : SendPacket
    {
        internal CmsgPartyLeave()
            : base(326)
        {
        }
    }
}
