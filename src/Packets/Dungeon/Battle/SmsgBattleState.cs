/*
 * Parses a battle snapshot. First comes a champion flag byte, which is true only when it equals 1.
 * Then come tagged records until a tag other than 1 or 2 appears. Monster records create
 * GenericMonster objects that read their own battle state and buffs from the shared reader, and
 * player records are an int serial and two bytes.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Entities;
using BELRIRA.Core.Network.Packets;
using System.Linq;
using System.Collections.Generic;

namespace BELRIRA.Packets.Dungeon.Battle
{
    public class SmsgBattleState : RecvPacket
    {
        internal readonly bool IsChampionBattle;
        internal readonly BattleStateDataPlayer[] Players;
        internal readonly GenericMonster[] Monsters;

        internal SmsgBattleState(PacketReader reader)
        {
            IsChampionBattle = reader.ReadByte() == 1;
            var playerData = new List<BattleStateDataPlayer>();
            var monsterData = new List<GenericMonster>();

            bool reading = true;
            while(reading)
            {
                // Tag 1 is a monster, tag 2 is a player, and any other value, such as 0, stops the
                // loop after being consumed.
                byte type = reader.ReadByte();
                switch(type)
                {
                    case 1:
                        GenericMonster monster = new GenericMonster((Serial)reader.ReadInt());
                        // The monster's state must be read before its buffs, because both are read
                        // one after the other from the same stream.
                        monster.DeserializeBattleState(reader);
                        monster.Buffs.Read(reader);
                        monsterData.Add(monster);
                        break;
                    case 2:
                        playerData.Add(new BattleStateDataPlayer((Serial)reader.ReadInt(), reader.ReadByte(), reader.ReadByte()));
                        break;
                    default:
                        reading = false;
                        break;
                }
            }

            Players = playerData.ToArray();
            Monsters = monsterData.ToArray();
        }
    }
}
