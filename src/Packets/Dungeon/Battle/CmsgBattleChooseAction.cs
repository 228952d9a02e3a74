/*
 * Outgoing packet 387: the action as one byte, the offset and the target serial as ints, then the
 * tile byte, in that order.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class CmsgBattleChooseAction : SendPacket
    {
        internal CmsgBattleChooseAction(EBattleActionType action, int offset, Serial target, byte tile)
            : base(387)
        {
            _Stream.Write((byte)action);
            _Stream.Write(offset);
            _Stream.Write((int)target);
            _Stream.Write(tile);
        }
    }
}
