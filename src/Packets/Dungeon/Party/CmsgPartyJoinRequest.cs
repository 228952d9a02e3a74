/*
 * Outgoing packet 320 whose body is a single serial written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Party
{
    public class CmsgPartyJoinRequest : SendPacket
    {
        internal CmsgPartyJoinRequest(Serial serial)
            : base(320)
        {
            _Stream.Write((int)serial);
        }
    }
}
