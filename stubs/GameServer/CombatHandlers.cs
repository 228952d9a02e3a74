/*
 * The stand-in server's battles and challenges. A battle (Battle) is fought by players in teams
 * and, unless it is a challenge, one group of monsters. It runs in the client's steps: the state
 * (SmsgBattleState) to every fighter; once all have acknowledged it, who is ready
 * (SmsgBattlePartyReady); once every fighter still standing has chosen an action, the round
 * (SmsgBattleRound) computed from the choices, ending with code 0; once all have played it, the
 * end (SmsgBattleEnd) or the next state. A challenge (277) goes to the other player with the
 * challenger's serial (278), and the challenger sees the other's portrait (276); a yes starts a
 * battle of the challenger's party against the other's, a no or a -1 closes the dialogs (278 -1).
 */
using System;
using System.Linq;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal static class CombatHandlers
	{
		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_BATTLE_STATE_ACK, (session, reader) => Reach(session, Battle.Steps.Acked));
			server.Register(OpCodes.CMSG_BATTLE_CHOOSE_ACTION, ChooseAction);
			server.Register(OpCodes.CMSG_BATTLE_ROUND_PLAYED, (session, reader) => Reach(session, Battle.Steps.Played));
			server.Register(OpCodes.CMSG_DUNGEON_CHALLENGE_REQUEST, ChallengeRequest);
			server.Register(OpCodes.CMSG_DUNGEON_CHALLENGE_RESPONSE, ChallengeResponse);
		}

		/// <summary>
		/// The session's party meets a group of monsters.
		/// </summary>
		internal static void Encounter(Session session)
		{
			if (session.Battle == null)
			{
				new Battle(PartyHandlers.Members(session), null).Start();
			}
		}

		/// <summary>
		/// The session's fighter reaches the step and its battle goes on.
		/// </summary>
		private static void Reach(Session session, Battle.Steps step)
		{
			Battle.Fighter fighter = session.RequireCharacter() ? session.Battle?.Fighters.FirstOrDefault(f => f.Session == session) : null;
			if (fighter != null)
			{
				fighter.Step = step;
				session.Battle.Next();
			}
		}

		private static void ChooseAction(Session session, PacketReader reader)
		{
			Battle.Fighter fighter = session.Battle?.Fighters.FirstOrDefault(f => f.Session == session);
			if (fighter != null)
			{
				fighter.Action = (EBattleActionType)reader.ReadByte();
				fighter.Offset = reader.ReadInt();
				fighter.Target = reader.ReadInt();
				fighter.MoveTo = reader.ReadByte();
			}
			Reach(session, Battle.Steps.Chosen);
		}

		private static void ChallengeRequest(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Session target = PartyHandlers.Ask(session, reader, OpCodes.SMSG_DUNGEON_CHALLENGE, other =>
				other.Battle != null || session.Battle != null ? $"{other.Character.Name} cannot take up a challenge now."
				: PartyHandlers.Members(session).Contains(other) ? "You cannot challenge your own party."
				: null);
			if (target == null)
			{
				return;
			}
			Character other = target.Character;
			SendPacket portrait = new SendPacket(OpCodes.SMSG_DUNGEON_PORTRAIT);
			portrait._Stream.Write(other.Serial);
			portrait._Stream.Write((ushort)EPortraitType.RogueGallery);
			portrait._Stream.Write((byte)(other.Appearance[0] == 0 ? 1 : 0));
			portrait._Stream.Write(other.Class);
			portrait._Stream.Write((ushort)(other.Appearance[1] + 1));
			for (int i = 2; i < 7; i++)
			{
				portrait._Stream.Write(other.Appearance[i]);
			}
			portrait._Stream.Write((ushort)0);
			session.Send(portrait);
		}

		private static void ChallengeResponse(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			bool accept = reader.ReadBool();
			Session challenger = PartyHandlers.Answered(session, OpCodes.SMSG_DUNGEON_CHALLENGE);
			if (challenger == null)
			{
				return;
			}
			Console.WriteLine($"{session}: {(accept ? "takes up" : "refuses")} {challenger.Character.Name}'s challenge.");
			if (!accept || challenger.Battle != null || session.Battle != null)
			{
				PartyHandlers.Refuse(challenger, OpCodes.SMSG_DUNGEON_CHALLENGE, $"{session.Character.Name} refuses your challenge.");
				return;
			}
			new Battle(PartyHandlers.Members(challenger), PartyHandlers.Members(session)).Start();
		}
	}
}
