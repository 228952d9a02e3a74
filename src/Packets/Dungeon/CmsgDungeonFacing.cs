/*
 * Outgoing packet 259 whose body is only the direction as one byte, the same layout as move packet
 * 258.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Assets.Maps;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonFacing : SendPacket
    {
        internal CmsgDungeonFacing(EDirection4 direction)
            : base(259)
        {
            _Stream.Write((byte)direction);
        }
    }
}
