/*
 * Reads a one-byte end type and then a bool, in that order. The byte is cast directly to
 * EBattleEndType.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class SmsgBattleEnd : RecvPacket
    {
        internal readonly EBattleEndType EndType;
        internal readonly bool ChallengeWin;

        internal SmsgBattleEnd(PacketReader reader)
        {
            EndType = (EBattleEndType)reader.ReadByte();
            ChallengeWin = reader.ReadBool();
        }
    }
}
