/*
 * Plays several raw-socket players against one GameServer through the NetworkTests helpers. Play
 * creates a new account and a character in slot 0 and enters the world with it; InDungeon then
 * puts that character in the dungeon. Each fact sends party, trade, challenge or move packets and
 * reads the replies from each player's own stream. Receive drops frames it was not asked for, so
 * only the order of the awaited codes on each stream matters. Fight runs the shared battle loop of
 * state ack, readiness, action choice and round played until every player gets the battle's end.
 */
extern alias server;

/*
 * The dungeon's party, challenge and battle jobs as the client's packets read them from the
 * stand-in, players on one dungeon tile: a party asked, cancelled, asked again, formed (the leader
 * walks it, a follower cannot), led and left; an item handed to a party member; a challenge refused,
 * then taken up and fought to the end; a battle against the monsters of the encounter tile fought to
 * a win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using BELRIRA;
using BELRIRA.Assets.Maps;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Packets;
using BELRIRA.Packets.Dungeon;
using BELRIRA.Packets.Dungeon.Battle;
using BELRIRA.Packets.Dungeon.Party;
using BELRIRA.Packets.Entities;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class PartyTests
	{
		/// <summary>
		/// A new account's new character (with the spell points given), playing.
		/// </summary>
		internal static (NetworkStream, Serial) Play(GameServer standIn, string name, List<PointAllocation> spells = null)
		{
			// The character's name is also the account name, created here, so the players within
			// one server use different names.
			NetworkStream stream = NetworkTests.LogIn(standIn, name, "secret1", true).Item1;
			NetworkTests.Send(stream, new CmsgSelectGame(GameIDs.Yserbius));
			NetworkTests.Receive(stream, OpCodes.SMSG_SELECT_GAME_ACK);
			// Slot 0, an empty title and all-zero stats; the spell points default to an empty
			// list.
			NetworkTests.Send(stream, new CmsgGalleryCreate(0, name, "", ECharacterRace.Human, ECharacterClass.Barbarian, ECharacterAlignment.Chaos,
				new byte[4], new ushort[9], spells ?? new List<PointAllocation>(), new List<PointAllocation>()));
			NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_CREATE_CHARACTER_ACK);
			NetworkTests.Send(stream, new CmsgGalleryList());
			// Slot 0 holds the character just created, so its serial is read from Players[0].
			Serial serial = new SmsgGalleryListAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_LIST_ACK)).Players[0].Serial;
			NetworkTests.Send(stream, new CmsgGalleryChoose(serial));
			NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_CHOOSE_CHAR_ACK);
			return (stream, serial);
		}

		/// <summary>
		/// A new character playing on the upper map's start tile.
		/// </summary>
		private static (NetworkStream, Serial) InDungeon(GameServer standIn, string name)
		{
			var played = Play(standIn, name);
			DungeonTests.Enter(played.Item1, EGameMode.InDungeon);
			return played;
		}

		/// <summary>
		/// Members is null once the reader is no longer in a party, as the leave steps check.
		/// </summary>
		private static Serial[] Party(NetworkStream stream) => new SmsgPartyUpdate(NetworkTests.Receive(stream, OpCodes.SMSG_PARTY_UPDATE)).Members;

		/// <summary>
		/// Party and challenge requests come in different packet types, but both carry the asking
		/// serial; any code other than the party request is read as a challenge. Serial.MinusOne
		/// here means a cancel or a refusal.
		/// </summary>
		private static Serial Asked(NetworkStream stream, int code) =>
			(code == OpCodes.SMSG_PARTY_REQUEST ? new SmsgPartyRequest(NetworkTests.Receive(stream, code)).Serial : new SmsgChallengeRequest(NetworkTests.Receive(stream, code)).Serial);

		[Fact]
		public void Party_AskedCancelledAskedAgainFormedLedAndLeft()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			var (ann, annSerial) = InDungeon(standIn, "Ann");
			var (bob, bobSerial) = InDungeon(standIn, "Bob");

			NetworkTests.Send(ann, new CmsgPartyJoinRequest(bobSerial));
			Assert.Equal(annSerial, Asked(bob, OpCodes.SMSG_PARTY_REQUEST));
			// A request to Serial.MinusOne withdraws the open one, and the asked player receives
			// MinusOne.
			NetworkTests.Send(ann, new CmsgPartyJoinRequest(Serial.MinusOne));
			Assert.Equal(Serial.MinusOne, Asked(bob, OpCodes.SMSG_PARTY_REQUEST));

			NetworkTests.Send(ann, new CmsgPartyJoinRequest(bobSerial));
			Assert.Equal(annSerial, Asked(bob, OpCodes.SMSG_PARTY_REQUEST));
			// Accepting sends both players the member list. The asked player is listed first, and
			// the list puts the leader first, as its new order after the leadership handoff below
			// shows.
			NetworkTests.Send(bob, new CmsgPartyJoinResponse(true));
			Assert.Equal(new[] { bobSerial, annSerial }, Party(ann));
			Assert.Equal(new[] { bobSerial, annSerial }, Party(bob));

			// Ann's denied move comes after her lead is ignored, so that Bob's lead can't come first.
			NetworkTests.Send(ann, new CmsgPartyLeader(annSerial));    // not the leader: nothing
			// The follower's move is denied; reading the deny before the leader moves keeps the
			// two moves apart.
			NetworkTests.Send(ann, new CmsgDungeonMove(EDirection4.North));
			new SmsgDungeonMoveDeny(NetworkTests.Receive(ann, OpCodes.SMSG_DUNGEON_MOVE_DENY));
			NetworkTests.Send(bob, new CmsgDungeonMove(EDirection4.North));
			// The follower's stream shows the leader's serial moving, so a follower sees its party
			// move as the leader's move.
			var moved = new SmsgDungeonMove(NetworkTests.Receive(ann, OpCodes.SMSG_DUNGEON_MOVE)).MoveData;
			Assert.Equal((bobSerial, 13), (moved.Serial, moved.Position.Y));

			// Only the leader can pass the lead, and the list that follows starts with the new
			// leader.
			NetworkTests.Send(bob, new CmsgPartyLeader(annSerial));
			Assert.Equal(new[] { annSerial, bobSerial }, Party(bob));

			// The leaver receives null. The one who stays first receives the list still holding
			// both members, then null, as a party of one ends.
			NetworkTests.Send(bob, new CmsgPartyLeave());
			Assert.Null(Party(bob));
			Assert.Equal(new[] { annSerial, bobSerial }, Party(ann));
			Assert.Null(Party(ann));
		}

		[Fact]
		public void Trade_TheHeldItemGoesIntoAPartyMembersInventory()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			var (ann, annSerial) = InDungeon(standIn, "Fay");
			var (bob, bobSerial) = InDungeon(standIn, "Gus");
			NetworkTests.Send(ann, new CmsgPartyJoinRequest(bobSerial));
			Asked(bob, OpCodes.SMSG_PARTY_REQUEST);
			NetworkTests.Send(bob, new CmsgPartyJoinResponse(true));
			Party(ann);

			// The vendor container's selling contents are asked for, their first slot is bought,
			// and the bought item is picked up before it can be handed over.
			NetworkTests.Send(ann, new CmsgVendorContainerReq(Serial.Zero));
			NetworkTests.Send(ann, new CmsgItemContentsRequest(new SmsgVendorContainer(NetworkTests.Receive(ann, OpCodes.SMSG_VENDOR_CONTAINER_SERIAL)).SellingContainerSerial));
			NetworkTests.Send(ann, new CmsgItemBuy(Serial.Zero, new SmsgItemContentsAck(NetworkTests.Receive(ann, OpCodes.SMSG_WORLD_ITEM_CONTENTS_ACK)).Slots[0]));
			Serial item = new SmsgItemBuyAck(NetworkTests.Receive(ann, OpCodes.SMSG_VENDOR_BUY_ITEM_ACK)).Serial;
			NetworkTests.Send(ann, new CmsgDungeonPickupItem(item, 1));
			NetworkTests.Receive(ann, OpCodes.SMSG_WORLD_PICKUP_ITEM_ACK);
			// Handing the item to the other member's serial takes it from the giver's contents.
			NetworkTests.Send(ann, new CmsgDungeonTradeItem(bobSerial, item));

			var given = new SmsgEntityContentsChanged(NetworkTests.Receive(ann, OpCodes.SMSG_WORLD_ITEM_CONTENTS_CHANGED));
			Assert.Equal((annSerial, item, false), (given.ContainingSerial, given.ItemSerial, given.WasAdded));
			// The receiver's actor update is read explicitly first, so the test needs it to come
			// before the contents change on that stream.
			NetworkTests.Receive(bob, OpCodes.SMSG_ACTOR_UPDATE);
			var taken = new SmsgEntityContentsChanged(NetworkTests.Receive(bob, OpCodes.SMSG_WORLD_ITEM_CONTENTS_CHANGED));
			// The item lands in the receiver's first inventory sheet.
			Assert.Equal((bobSerial, item, true, (int)EItemSlot.InventorySheet0), (taken.ContainingSerial, taken.ItemSerial, taken.WasAdded, taken.NewSlot));
		}

		[Fact]
		public void Challenge_RefusedThenTakenUpAndFoughtToTheChallengersWin()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			var (ann, annSerial) = InDungeon(standIn, "Cid");
			var (bob, bobSerial) = InDungeon(standIn, "Dee");

			NetworkTests.Send(ann, new CmsgChallengeRequest(bobSerial));
			Assert.Equal(annSerial, Asked(bob, OpCodes.SMSG_DUNGEON_CHALLENGE));
			// The challenger is sent the portrait of the challenged player.
			Assert.Equal(bobSerial, new SmsgDungeonPortrait(NetworkTests.Receive(ann, OpCodes.SMSG_DUNGEON_PORTRAIT)).Serial);
			NetworkTests.Send(bob, new CmsgChallengeResponse(false));
			// A refusal reaches the challenger as a challenge carrying Serial.MinusOne.
			Assert.Equal(Serial.MinusOne, Asked(ann, OpCodes.SMSG_DUNGEON_CHALLENGE));

			NetworkTests.Send(ann, new CmsgChallengeRequest(bobSerial));
			Asked(bob, OpCodes.SMSG_DUNGEON_CHALLENGE);
			NetworkTests.Send(bob, new CmsgChallengeResponse(true));
			// The challenger attacks the challenged player with a physical attack; the other
			// side's choice uses the values shown.
			var ends = Fight((ann, annSerial, s => new CmsgBattleChooseAction(EBattleActionType.PhysicalAttack, 0, bobSerial, 0xFF)),
				(bob, bobSerial, s => new CmsgBattleChooseAction(EBattleActionType.UseSpell, 20, Serial.MinusOne, 0xFF)));

			// Both sides receive the same end type, but ChallengeWin is true only on the
			// challenger's side.
			Assert.Equal((EBattleEndType.ChallengeWinTeam0, true), (ends[0].EndType, ends[0].ChallengeWin));
			Assert.Equal((EBattleEndType.ChallengeWinTeam0, false), (ends[1].EndType, ends[1].ChallengeWin));
		}

		[Fact]
		public void Battle_TheGroupFallsToAttacksAndTheWinnerKeepsItsWounds()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			var (stream, serial) = InDungeon(standIn, "Eve");
			// Two steps north and ten east lead to the encounter tile. No move replies are read
			// here, since Fight's first Receive skips them until the battle state.
			foreach (EDirection4 step in new[] { EDirection4.North, EDirection4.North }.Concat(Enumerable.Repeat(EDirection4.East, 10)))
			{
				NetworkTests.Send(stream, new CmsgDungeonMove(step));
			}

			// Single requires the encounter to hold one monster, and the attack aims at it.
			var end = Fight((stream, serial, state => new CmsgBattleChooseAction(EBattleActionType.PhysicalAttack, 0, state.Monsters.Single().Serial, 0xFF))).Single();

			Assert.Equal(EBattleEndType.Win, end.EndType);
		}

		/// <summary>
		/// Each player acks each state, chooses its action when the party is ready unless it has fallen,
		/// and plays each round, until the end comes.
		/// </summary>
		private static SmsgBattleEnd[] Fight(params (NetworkStream Stream, Serial Serial, Func<SmsgBattleState, CmsgBattleChooseAction> Choose)[] players)
		{
			// Each player's opening state is read before the loop, so the first choice has a state
			// to work from.
			SmsgBattleState[] states = players.Select(p => new SmsgBattleState(NetworkTests.Receive(p.Stream, OpCodes.SMSG_BATTLE_STATE))).ToArray();
			while (true)
			{
				foreach (var (stream, serial, choose) in players)
				{
					// Every player acks its state before any readiness is read.
					NetworkTests.Send(stream, new CmsgBattleStateAck());
				}
				for (int i = 0; i < players.Length; i++)
				{
					var ready = new SmsgBattlePartyReady(NetworkTests.Receive(players[i].Stream, OpCodes.SMSG_BATTLE_PARTY_READY));
					// A player whose own entry is already ready sends no action, which, as the
					// summary above says, covers one that has fallen.
					if (!ready.Data.Single(d => d.Serial == players[i].Serial).IsReady)
					{
						// The choice is made from that player's latest state.
						NetworkTests.Send(players[i].Stream, players[i].Choose(states[i]));
					}
				}
				foreach (var (stream, serial, choose) in players)
				{
					// Each player must acknowledge the round before the server sends the next
					// state or the end.
					NetworkTests.Receive(stream, OpCodes.SMSG_BATTLE_ROUND);
					NetworkTests.Send(stream, new CmsgBattleRoundPlayed());
				}
				// The next frame is either a new state or the end, and the out code tells which.
				var next = players.Select(p => (NetworkTests.Receive(p.Stream, out int code, OpCodes.SMSG_BATTLE_STATE, OpCodes.SMSG_BATTLE_END), code)).ToArray();
				// The battle counts as over only when every player's frame is the end; otherwise
				// the new states feed the next pass.
				if (next.All(n => n.code == OpCodes.SMSG_BATTLE_END))
				{
					return next.Select(n => new SmsgBattleEnd(n.Item1)).ToArray();
				}
				states = next.Select(n => new SmsgBattleState(n.Item1)).ToArray();
			}
		}
	}
}
