/*
 * Builds an outgoing message whose only payload is the new dungeon status, narrowed to one byte.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Dungeon
{
    internal class CmsgDungeonStatusChanged : SendPacket
    {
        internal CmsgDungeonStatusChanged(EDungeonStatus newStatus) : base(281)
        {
            _Stream.Write((byte)newStatus);
        }
    }
}
