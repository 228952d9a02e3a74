/*
 * Outgoing packet 275: the receiving player's serial first, then the item's serial, both written
 * as ints.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonTradeItem : SendPacket
    {
        internal CmsgDungeonTradeItem(Serial targetPlayerSerial, Serial itemSerial)
            : base(275)
        {
            _Stream.Write((int)targetPlayerSerial);
            _Stream.Write((int)itemSerial);
        }
    }
}
