/*
 * Outgoing packet 100: the serial as a fixed four-byte int, then the amount as a variable-length
 * 7-bit int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonPickupItem : SendPacket
    {
        internal CmsgDungeonPickupItem(Serial serial, int amount)
            : base(100)
        {
            _Stream.Write((int)serial);
            _Stream.Write7BitInt(amount);
        }
    }
}
