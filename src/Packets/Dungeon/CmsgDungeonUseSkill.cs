/*
 * Outgoing packet 262. It writes a ushort holding the skill index OR'd with 0x0100 for non-spells,
 * so index 5 as a skill gives 0x0105 and as a spell gives 0x0005. The target serial follows as an
 * int.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class CmsgDungeonUseSkill : SendPacket
    {
        internal CmsgDungeonUseSkill(int skillIndex, bool isSpell, Serial target)
            : base(262)
        {
            ushort flags = ((ushort)((uint)skillIndex | (isSpell ? 0x0000 : 0x0100)));
            _Stream.Write(flags);
            _Stream.Write((int)target);
        }
    }
}
