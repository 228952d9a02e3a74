/*
 * Outgoing packet 258 whose body is only the direction as a single byte, the same layout as facing
 * packet 259.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Assets.Maps;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonMove : SendPacket
    {
        internal CmsgDungeonMove(EDirection4 direction)
            : base(258)
        {
            _Stream.Write((byte)direction);
        }
    }
}
