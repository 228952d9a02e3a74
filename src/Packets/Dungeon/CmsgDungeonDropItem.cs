/*
 * Outgoing packet 98: the target serial as an int, then the slot byte.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonDropItem : SendPacket
    {
        internal CmsgDungeonDropItem(Serial target, byte slot)
            : base(98)
        {
            _Stream.Write((int)target);
            _Stream.Write(slot);
        }
    }
}
