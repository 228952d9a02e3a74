/*
 * Reads nothing itself. It keeps the reader so that whoever handles the packet can parse the round
 * body afterwards.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class SmsgBattleRound : RecvPacket
    {
        private readonly PacketReader _Reader;

        internal PacketReader Reader { get { return _Reader; } }

        internal SmsgBattleRound(PacketReader reader)
        {
            _Reader = reader;
        }
    }
}
