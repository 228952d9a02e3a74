/*
 * One battle of the stand-in server (CombatHandlers runs its steps): the players in two teams, each
 * on a tile of its side with the health it fights with, and in a battle against monsters one group
 * of them on team 1's side, with its names, how many are left and its picture. A round is computed
 * from the choices, in the order the players stand: an attack, a spell, a skill or an item used on
 * an enemy fells one monster of the group or takes PlayerHit from a player; used on oneself (-1) or
 * an ally, it heals Heal. The party's leader may flee a battle against monsters. Then the monsters
 * left hit one standing player after another for MonsterHit each. The battle ends when one side
 * has no one standing, or after a flight. Against monsters the players keep what they lost; a
 * defeat is their death, which takes them back to the street with their health whole. A challenge
 * takes nothing from anyone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class Battle
	{
		internal const int MonsterCount = 3, MonsterHit = 2, PlayerHit = 4, Heal = 2;
		internal const byte MonsterTile = 1;
		/// <summary>
		/// The monster group's serial: above the characters' serials.
		/// </summary>
		internal const int MonsterSerial = 0x40000000;
		private const ushort MonsterIcon = 1, MonsterPicture = 16;

		internal enum Steps
		{
			Waiting, Acked, Chosen, Played
		}

		internal sealed class Fighter
		{
			internal Session Session;
			internal byte Team, Tile;
			internal int Health;
			internal Steps Step;
			internal EBattleActionType Action;
			internal int Offset, Target;
			internal byte MoveTo;

			internal bool IsStanding => Health > 0;

			internal Character Character => Session.Character;
		}

		internal readonly List<Fighter> Fighters = new List<Fighter>();
		private readonly bool _Champion;
		private int _Monsters;
		private bool _Fled;
		private int _Round;
		/// <summary>
		/// The step the battle waits for every fighter to reach.
		/// </summary>
		private Steps _Awaited = Steps.Acked;

		/// <summary>
		/// A battle of the party against monsters, or, given a second team, a challenge.
		/// </summary>
		internal Battle(List<Session> party, List<Session> challenged)
		{
			_Champion = challenged != null;
			_Monsters = _Champion ? 0 : MonsterCount;
			Add(party, 0);
			Add(challenged ?? new List<Session>(), 1);
		}

		private void Add(List<Session> sessions, byte team)
		{
			foreach (Session session in sessions)
			{
				Fighters.Add(new Fighter { Session = session, Team = team, Tile = (byte)(Fighters.Count(f => f.Team == team)), Health = session.Character.Health - session.Character.HealthLost });
				session.Battle = this;
			}
		}

		internal void Start()
		{
			Console.WriteLine($"Battle of {string.Join(", ", Fighters.Select(f => f.Character.Name))}{(_Champion ? " (a challenge)" : $" against {_Monsters} goblins")}.");
			SendState();
		}

		private void SendAll(SendPacket packet) => Fighters.ForEach(f => f.Session.Send(packet));

		private void SendState()
		{
			SendPacket state = new SendPacket(OpCodes.SMSG_BATTLE_STATE);
			state._Stream.Write((byte)(_Champion ? 1 : 0));
			if (!_Champion)
			{
				state._Stream.Write((byte)1);
				state._Stream.Write(MonsterSerial);
				state._Stream.WriteAsciiPrefix("Goblin");
				state._Stream.WriteAsciiPrefix("Goblins");
				state._Stream.Write((ushort)_Monsters);
				state._Stream.Write(MonsterTile);
				state._Stream.Write((ushort)100);
				state._Stream.Write((byte)EPortraitType.Picture);
				state._Stream.Write(MonsterIcon);
				state._Stream.Write(MonsterPicture);
				state._Stream.Write7BitInt(0);
			}
			foreach (Fighter fighter in Fighters)
			{
				state._Stream.Write((byte)2);
				state._Stream.Write(fighter.Character.Serial);
				state._Stream.Write(fighter.Tile);
				state._Stream.Write(fighter.Team);
			}
			state._Stream.Write((byte)0);
			_Awaited = Steps.Acked;
			SendAll(state);
		}

		private void SendReady()
		{
			SendPacket ready = new SendPacket(OpCodes.SMSG_BATTLE_PARTY_READY);
			ready._Stream.Write(!_Champion);
			foreach (Fighter fighter in Fighters)
			{
				ready._Stream.Write((byte)1);
				ready._Stream.Write(fighter.Character.Serial);
				ready._Stream.Write((byte)(fighter.IsStanding ? 0 : 1));
				ready._Stream.Write((ushort)0);
			}
			ready._Stream.Write((byte)0);
			_Awaited = Steps.Chosen;
			SendAll(ready);
		}

		/// <summary>
		/// Goes on once every fighter has reached the step awaited (a fallen one chooses nothing).
		/// </summary>
		internal void Next()
		{
			if (Fighters.Any(f => f.Step != _Awaited && (_Awaited != Steps.Chosen || f.IsStanding)))
			{
				return;
			}
			Fighters.ForEach(f => f.Step = Steps.Waiting);
			switch (_Awaited)
			{
				case Steps.Acked:
					SendReady();
					break;
				case Steps.Chosen:
					PlayRound();
					break;
				case Steps.Played:
					EndOrGoOn();
					break;
			}
		}

		private bool Beaten(byte team) => !Fighters.Any(f => f.Team == team && f.IsStanding) && (team == 0 || _Champion || _Monsters == 0);

		private void PlayRound()
		{
			RoundWriter round = new RoundWriter();
			foreach (Fighter fighter in Fighters.Where(f => f.IsStanding))
			{
				if (fighter.MoveTo < 6 && !Fighters.Any(f => f.Team == fighter.Team && f.Tile == fighter.MoveTo))
				{
					fighter.Tile = fighter.MoveTo;
				}
				Fighter target = Fighters.FirstOrDefault(f => f.Character.Serial == fighter.Target) ?? (fighter.Target == -1 ? fighter : null);
				string name = fighter.Character.Name;
				if (fighter.Action == EBattleActionType.Flee)
				{
					_Fled = !_Champion && (fighter.Session.Party == null || fighter.Session.Party[0] == fighter.Session);
					round.Message(EMessageType.Combat, _Fled ? $"{name} flees!" : $"{name} cannot flee.");
				}
				else if (fighter.Target == MonsterSerial && _Monsters > 0)
				{
					_Monsters--;
					round.Message(EMessageType.Combat_Harmful, $"{name} fells a goblin.");
					round.Health(MonsterSerial, _Monsters, 100);
				}
				else if (target != null && target.Team != fighter.Team && target.IsStanding)
				{
					Hurt(round, target, PlayerHit, $"{name} hits {target.Character.Name} for {PlayerHit}.");
				}
				else if (target != null && target.Team == fighter.Team && target.IsStanding)
				{
					target.Health = Math.Min(target.Character.Health, target.Health + Heal);
					round.Message(EMessageType.HealthRestore_Blue, $"{name} heals {target.Character.Name} for {Heal}.");
					round.Text(EBattleTextColor.Heal, target.Character.Serial, "+" + Heal);
					round.Health(target.Character.Serial, target.Health, target.Health * 100 / target.Character.Health);
				}
			}

			List<Fighter> standing = Fighters.Where(f => f.Team == 0 && f.IsStanding).ToList();
			if (_Monsters > 0 && !_Fled && standing.Count > 0)
			{
				Fighter victim = standing[_Round % standing.Count];
				int hit = _Monsters * MonsterHit;
				Hurt(round, victim, hit, $"The goblins hit {victim.Character.Name} for {hit}.");
			}
			_Round++;
			round.End();
			_Awaited = Steps.Played;
			SendAll(round.Packet);
		}

		private static void Hurt(RoundWriter round, Fighter target, int hit, string line)
		{
			target.Health = Math.Max(0, target.Health - hit);
			round.Message(EMessageType.Combat_Harmful, line);
			round.Text(EBattleTextColor.Physical, target.Character.Serial, "-" + hit);
			round.Health(target.Character.Serial, target.Health, target.Health * 100 / target.Character.Health);
			if (!target.IsStanding)
			{
				round.Message(EMessageType.Combat_Harmful, $"{target.Character.Name} falls!");
			}
		}

		private void EndOrGoOn()
		{
			bool lost = Beaten(0), won = Beaten(1);
			if (!lost && !won && !_Fled)
			{
				SendState();
				return;
			}

			EBattleEndType end = _Champion ? (won ? EBattleEndType.ChallengeWinTeam0 : EBattleEndType.ChallengeWinTeam1)
				: _Fled ? EBattleEndType.Flee : won ? EBattleEndType.Win : EBattleEndType.Lose;
			Console.WriteLine($"Battle of {string.Join(", ", Fighters.Select(f => f.Character.Name))}: {end}.");
			foreach (Fighter fighter in Fighters)
			{
				Session session = fighter.Session;
				session.Battle = null;
				SendPacket packet = new SendPacket(OpCodes.SMSG_BATTLE_END);
				packet._Stream.Write((byte)end);
				packet._Stream.Write(_Champion && (fighter.Team == 0) == won);
				session.Send(packet);
				if (_Champion)
				{
					// A challenge costs no health: the rounds' health goes back to what the characters keep.
					Fighters.ForEach(other => GalleryHandlers.SendActor(session, other.Character, other == fighter));
					continue;
				}
				if (lost)
				{
					DungeonHandlers.Death(session);
				}
				else
				{
					fighter.Character.HealthLost = fighter.Character.Health - Math.Max(1, fighter.Health);
					GalleryHandlers.SendActor(session, fighter.Character, true);
				}
			}
		}

		/// <summary>
		/// A fighter whose session closed falls, and the battle goes on without waiting for it.
		/// </summary>
		internal void Leave(Session session)
		{
			Fighter fighter = Fighters.FirstOrDefault(f => f.Session == session);
			if (fighter != null)
			{
				Fighters.Remove(fighter);
				session.Battle = null;
				if (Fighters.Count > 0)
				{
					Next();
				}
			}
		}

		/// <summary>
		/// A round's body in SmsgBattleRound's codes.
		/// </summary>
		private sealed class RoundWriter
		{
			internal readonly SendPacket Packet = new SendPacket(OpCodes.SMSG_BATTLE_ROUND);

			internal void Message(EMessageType type, string text)
			{
				Packet._Stream.Write((byte)EBattleActionCodes.Message);
				Packet._Stream.Write((byte)type);
				Packet._Stream.Write((byte)EBattleActionMsgTypes.All);
				Packet._Stream.WriteAsciiPrefix(text);
			}

			internal void Health(int serial, int count, int percent)
			{
				Packet._Stream.Write((byte)EBattleActionCodes.HealthUpdate);
				Packet._Stream.Write(serial);
				Packet._Stream.Write((ushort)count);
				Packet._Stream.Write((ushort)percent);
			}

			internal void Text(EBattleTextColor color, int serial, string text)
			{
				Packet._Stream.Write((byte)EBattleActionCodes.FloatingText);
				Packet._Stream.Write((byte)color);
				Packet._Stream.Write(serial);
				Packet._Stream.WriteAsciiPrefix(text);
			}

			internal void End() => Packet._Stream.Write((byte)EBattleActionCodes.RoundEnds);
		}
	}
}
