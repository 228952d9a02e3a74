/*
 * Outgoing packet 264 whose only body is the item serial, written as an int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonUseItem : SendPacket
    {
        internal CmsgDungeonUseItem(Serial serial)
            : base(264)
        {
            _Stream.Write((int)serial);
        }
    }
}
