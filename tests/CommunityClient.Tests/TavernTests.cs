/*
 * Runs the client's tavern packets and views against a GameServer started for each test. Play logs
 * a new account in, selects the game, creates one character and enters the world with it, and
 * returns the stream and serial that later steps send on. The tests write packets with
 * NetworkTests.Send and read replies by opcode with NetworkTests.Receive. They then decode the
 * replies or feed them to client classes such as LegacyClientGuildCache, YsPlayer and the tavern
 * views. TavernBoardTests build their views on the game thread, either through a one-shot
 * EventSink.BeforeDraw handler or through ItemsTests.Playing.
 */
extern alias server;

/*
 * The tavern's jobs as the client reads them from the stand-in: the room's serials and its chat
 * lines (speech to the room, a whisper to the character named), the updates its list goes by (away
 * in the tavern, gone to the street), a guild created, an invitation
 * accepted (the roster redrawn for the newcomer), a guild line and a leave through LegacyClientGuildCache, a board post whose author the
 * reader has not met shown by UiViewTavernBoards, the guild screens (the census's Cancel back to the
 * guild, the roster's buttons doing nothing once the guild is gone), the chat room restored after the boards (each line
 * that came while away shown once), and the Hall of Records' lists filled by the console's achievement
 * and speed run as UiViewTavernRecords shows them.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using BELRIRA;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Input;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems.Guilds;
using BELRIRA.Packets;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using BELRIRA.Packets.Tavern;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class TavernTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new TavernTests instance for each test, so each test gets its own server
		/// and its own accounts.
		/// </summary>
		private readonly GameServer _StandIn = new GameServer(0, () => 42);

		/// <summary>
		/// Starts the server before any Play call and registers a UserInterface and the fixed-size
		/// UiTests.TestFonts, so views built by the tests have both.
		/// </summary>
		public TavernTests()
		{
			_StandIn.Start();
			CoreBusServices.Register(new UserInterface(new InputManager()), true);
			CoreBusAssets.Register(new UiTests.TestFonts());
		}

		/// <summary>
		/// xUnit calls this after each test, which stops that test's server.
		/// </summary>
		public void Dispose() => _StandIn.Dispose();

		/// <summary>
		/// A new account's character of that name, in the world: its stream and serial.
		/// </summary>
		internal static (NetworkStream, Serial) Play(GameServer standIn, string name)
		{
			// The account name is the character name in lower case, which is why a whisper later
			// addresses "ann".
			NetworkStream stream = NetworkTests.LogIn(standIn, name.ToLower(), "secret1", true).Item1;
			stream.ReadTimeout = 10000; // a packet that doesn't come fails the test
			// The select must be acknowledged before the character is created, so the ack is
			// awaited first.
			NetworkTests.Send(stream, new CmsgSelectGame(GameIDs.Yserbius));
			NetworkTests.Receive(stream, OpCodes.SMSG_SELECT_GAME_ACK);
			NetworkTests.Send(stream, ModesTests.Create(0, name));
			NetworkTests.Send(stream, new CmsgGalleryList());
			// The new account holds only the character just created, so Players[0] is that
			// character.
			Serial serial = new SmsgGalleryListAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_LIST_ACK)).Players[0].Serial;
			NetworkTests.Send(stream, new CmsgGalleryChoose(serial));
			NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_CHOOSE_CHAR_ACK);
			return (stream, serial);
		}

		private static SmsgMessage Heard(NetworkStream stream) => new SmsgMessage(NetworkTests.Receive(stream, OpCodes.SMSG_MESSAGE));

		/// <summary>
		/// Decodes the next guild message and applies it to the given cache, which is how each
		/// cache is kept in step with the server.
		/// </summary>
		private static void Read(NetworkStream stream, LegacyClientGuildCache guild) =>
			guild.ReceiveMessage(new SmsgGuildMessage(NetworkTests.Receive(stream, OpCodes.SMSG_GUILD_MSG)));

		/// <summary>
		/// The next actor update of that serial, read as the client's YsPlayer reads it.
		/// </summary>
		private static YsPlayer Seen(NetworkStream stream, Serial serial)
		{
			// Loops past actor updates for other serials. For example, Bob may see his own update
			// before Ann's.
			while (true)
			{
				PacketReader update = NetworkTests.Receive(stream, OpCodes.SMSG_ACTOR_UPDATE);
				// Reads the header up to the sections flags, which tell Deserialize which parts of
				// the character follow.
				update.ReadByte();
				Serial which = update.ReadInt();
				update.Read7BitInt();
				ECharacterSerialization sections = (ECharacterSerialization)update.Read7BitInt();
				if (which == serial)
				{
					YsPlayer player = new YsPlayer(serial);
					// Deserialize takes the version by ref, and it starts at zero for a fresh
					// read.
					int version = 0;
					player.Deserialize(update, sections, ref version);
					return player;
				}
			}
		}

		[Fact]
		public void Chat_TheRoomHasBothHearsSpeechTheNamedCharacterAWhisperAndSeesOneGoAwayAndLeave()
		{
			(NetworkStream ann, Serial annSerial) = Play(_StandIn, "Ann");
			(NetworkStream bob, Serial bobSerial) = Play(_StandIn, "Bob");
			// Ann enters first and drains her own serial list, so the list Bob receives on
			// entering names both of them, in the order they entered.
			NetworkTests.Send(ann, new CmsgChangeLocation(EGameMode.InTavern));
			NetworkTests.Receive(ann, OpCodes.SMSG_SOCIAL_ALL_SERIALS);
			NetworkTests.Send(bob, new CmsgChangeLocation(EGameMode.InTavern));
			Assert.Equal(new[] { annSerial, bobSerial }, new SmsgSocialAllSerials(NetworkTests.Receive(bob, OpCodes.SMSG_SOCIAL_ALL_SERIALS)).Serials);

			// Speech goes to the whole room, so its target is empty.
			NetworkTests.Send(ann, new CmsgMessage(EMessageType.Speech, string.Empty, "hello"));
			SmsgMessage speech = Heard(bob);
			Assert.Equal((EMessageType.Speech, "Ann"), (speech.MsgType, speech.Sender));
			Assert.Contains("hello", speech.Message);

			// The whisper target is the lower-case name that Play used for the account.
			NetworkTests.Send(bob, new CmsgMessage(EMessageType.Whisper, "ann", "psst"));
			Heard(ann); // her own speech first
			SmsgMessage whisper = Heard(ann);
			Assert.Equal((EMessageType.Whisper, "Bob", "psst"), (whisper.MsgType, whisper.Sender, whisper.Message));

			// What Bob's list goes by: Ann away in the tavern, then in the street.
			NetworkTests.Send(ann, new CmsgAfkUpdate(true));
			// Ann's away flag reaches Bob as an actor update of her serial, with her mode still
			// InTavern.
			YsPlayer away = Seen(bob, annSerial);
			Assert.Equal((EGameMode.InTavern, true), (away.GameMode, away.IsAfk));
			NetworkTests.Send(ann, new CmsgChangeLocation(EGameMode.InStreet));
			Assert.Equal(EGameMode.InStreet, Seen(bob, annSerial).GameMode);
		}

		[Fact]
		public void Guild_CreatedThenAnInvitationAcceptedAGuildLineAndALeaveReachTheMembersCaches()
		{
			(NetworkStream ann, Serial annSerial) = Play(_StandIn, "Ann");
			(NetworkStream bob, Serial bobSerial) = Play(_StandIn, "Bob");
			// The first guild message after entering the world is applied to each cache, and it
			// must show no guild for either character.
			LegacyClientGuildCache annGuild = new LegacyClientGuildCache(), bobGuild = new LegacyClientGuildCache();
			Read(ann, annGuild);
			Read(bob, bobGuild);
			Assert.False(annGuild.HasGuild || bobGuild.HasGuild);

			NetworkTests.Send(ann, CmsgTavernGuildMessage.CreateNewGuild("Lanterns", "LNT", "We light the way."));
			PacketReader created = NetworkTests.Receive(ann, OpCodes.SMSG_GUILD_MSG);
			// The create reply is read by hand: a type byte, then a success flag.
			Assert.Equal(((byte)EGuildMsgType.Smsg_Create_Response, true), (created.ReadByte(), created.ReadBool()));
			Read(ann, annGuild);
			Read(ann, annGuild); // the requests to approve: none
			// The creator holds the top rank, MaxRankID.
			Assert.Equal(("Lanterns", "LNT", annGuild.MaxRankID), (annGuild.Name, annGuild.Abbreviation, annGuild.GetMember(annSerial, false).Rank));

			// The server's console-side invite returns its text line and sends Bob
			// SMSG_GUILD_INVITE.
			Assert.Equal("Ann invites Bob to Lanterns.", _StandIn.Guilds.Invite("Ann", "Bob"));
			SmsgGuildInvitation invitation = new SmsgGuildInvitation(NetworkTests.Receive(bob, OpCodes.SMSG_GUILD_INVITE));
			Assert.Equal(("Ann", "Lanterns"), (invitation.InvitingPlayerName, invitation.GuildName));
			NetworkTests.Send(bob, new CmsgGuildInvitationResponse(true, invitation.GuildID));
			// Accepting sends one guild message to Bob and one to Ann. The next message to Ann
			// carries Bob's online status.
			Read(bob, bobGuild);
			Read(ann, annGuild);
			// The roster redraws on a member's update: the newcomer's online status follows its addition.
			Serial redrawn = Serial.Zero;
			Action<Serial> roster = serial => redrawn = serial;
			EventSink.GuildRosterMemberUpdate += roster;
			// The finally block unsubscribes even if the read throws, so the static event keeps no
			// handler from this test.
			try { Read(ann, annGuild); }
			finally { EventSink.GuildRosterMemberUpdate -= roster; }
			Assert.Equal(bobSerial, redrawn);
			Assert.Equal(new[] { annSerial, bobSerial }, bobGuild.Members.Select(m => m.Serial));
			// The newcomer joins at MinRankID and is online.
			Assert.Equal((bobGuild.MinRankID, true), (annGuild.GetMember(bobSerial, false).Rank, annGuild.GetMember(bobSerial, false).IsOnline));

			NetworkTests.Send(bob, new CmsgMessage(EMessageType.Guild, string.Empty, "hi guild"));
			SmsgMessage line = Heard(ann);
			Assert.Equal((EMessageType.Guild, "Bob", "hi guild"), (line.MsgType, line.Sender, line.Message));

			// Leaving sends one message to each member. Bob's cache drops the guild, and Ann's
			// roster shrinks to her alone.
			NetworkTests.Send(bob, CmsgTavernGuildMessage.Leave());
			Read(bob, bobGuild);
			Read(ann, annGuild);
			Assert.False(bobGuild.HasGuild);
			Assert.Equal(new[] { annSerial }, annGuild.Members.Select(m => m.Serial));
		}

		[Fact]
		public void Records_AnAchievementAndASpeedRunFromTheConsoleFillTheRecordsTheyMeet()
		{
			(NetworkStream ann, _) = Play(_StandIn, "Ann");
			NetworkTests.Receive(ann, OpCodes.SMSG_ACHIEVEMENT_UPDATE); // the lists after the world enter
			// The console command takes the command name, the character's name and the achievement
			// name.
			_StandIn.Services.Command(new[] { "achieve", "Ann", "YS_E_K_L" });
			var achievement = new SmsgAchievementUpdate(NetworkTests.Receive(ann, OpCodes.SMSG_ACHIEVEMENT_UPDATE)).CharacterData.Single();
			// The achievement ID is the CRC32 checksum of its name string.
			Assert.Equal((CRC32.ComputeChecksum("YS_E_K_L"), true), (achievement.ID, achievement.IsUnlocked));
			// Gives 3725 seconds, which the records list shows as 1:02:05 (3600 + 120 + 5).
			_StandIn.Services.Command(new[] { "speedrun", "Ann", "3725" });
			var speedRun = new SmsgSpeedRunData(NetworkTests.Receive(ann, OpCodes.SMSG_SPEEDRUNDATA_RESPONSE));
			Assert.Equal((true, 3725f), (speedRun.IsSpeedRunEligibleSP, speedRun.SpeedRunTimeSeconds));

			UiViewTavernRecords view = new UiViewTavernRecords(null);
			NetworkTests.Send(ann, (SendPacket)CmsgTavernRecordsMessage.RequestIndex());
			PacketReader reply = NetworkTests.Receive(ann, OpCodes.SMSG_RECORDS_MSG);
			// The reply's first byte is read off here, so the view receives the reader positioned
			// after it.
			reply.ReadByte();
			view.Index_ReceivePacket(reply);
			// One cell row is kept for each record the index lists.
			string[][] rows = new string[view.Records.Length][];
			for (int id = 0; id < rows.Length; id++)
			{
				// Asks for page 0 of each record. Ann is the only character on this server, so
				// each list holds a single row.
				NetworkTests.Send(ann, (SendPacket)CmsgTavernRecordsMessage.RequestRecordList(id, 0));
				reply = NetworkTests.Receive(ann, OpCodes.SMSG_RECORDS_MSG);
				reply.ReadByte();
				view.List_ReceivePacket(reply);
				rows[id] = view.List.Rows.Single().Cells;
			}

			// Cells are rank, name and, for the first record, the time 1:02:05 from 3725 seconds.
			Assert.Equal(new[] { "1", "Ann", "1:02:05" }, rows[0].Take(3));
			Assert.Equal(new[] { "1", "Ann" }, rows[1].Take(2));
		}
	}

	// The post's face frame needs the kernel's graphics device: the view is built on the game thread.
	[Collection("Kernel")]
	public class TavernBoardTests
	{
		/// <summary>
		/// TavernBoardTests is not TavernTests, so this test starts and disposes its own server.
		/// </summary>
		[Fact]
		public void Boards_AThreadsPostByAnAuthorTheReaderHasNotMetShowsWithTheAuthor()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			(NetworkStream ann, Serial annSerial) = TavernTests.Play(standIn, "Ann");
			(NetworkStream bob, _) = TavernTests.Play(standIn, "Bob");
			// The reply to the new thread is read as a type byte, a 7-bit int that is skipped, and
			// then the new thread's ID.
			NetworkTests.Send(ann, CmsgTavernBoardMessage.CreateThread(1, "Lost lantern", "Has anyone seen it?"));
			PacketReader page = NetworkTests.Receive(ann, OpCodes.SMSG_BULLETIN_MSG);
			page.ReadByte();
			page.Read7BitInt();
			int thread = page.Read7BitInt();
			// Bob asks for page 0 of Ann's thread and has not met Ann, so the post's author must
			// come from the page itself.
			NetworkTests.Send(bob, CmsgTavernBoardMessage.RequestThread(1, thread, 0));
			page = NetworkTests.Receive(bob, OpCodes.SMSG_BULLETIN_MSG);
			page.ReadByte();

			UiViewTavernBoards view = new UiViewTavernBoards(null);
			string author = null;
			Exception failure = null;
			EventSink.DrawHandler build = null;
			// The handler removes itself first, so the build runs on a single frame only.
			build = (batch, totalSeconds) =>
			{
				EventSink.BeforeDraw -= build;
				// The registered LPKFileSystem is saved here and put back in the finally block, so
				// other tests keep their packs.
				LPKFileSystem packs = CoreBusServices.Get<LPKFileSystem>(false);
				CoreBusServices.Register(LoginTests.Packs.Value, true);
				ClientState state = CoreBusServices.Register(new ClientState(), true);
				// The fallback to an empty string makes author non-null even when Ann is not
				// found, so the wait below ends and the assert reports the difference.
				try { view.ReceiveThreadContents(page); author = state.GetPlayer(annSerial)?.Name ?? string.Empty; }
				catch (Exception x) { failure = x; }
				finally
				{
					state.Dispose();
					CoreBusServices.Unregister<LPKFileSystem>(false);
					if (packs != null) CoreBusServices.Register(packs, true);
				}
			};
			EventSink.BeforeDraw += build;
			// Blocks until the game thread has set either the author or the failure.
			BELRIRA.Tests.KernelFixture.WaitFor(() => author != null || failure != null);

			Assert.Null(failure);
			Assert.Equal((thread, 1, "Ann"), (view.ThreadID, view.Items.Children.OfType<BELRIRA.Legacy.Client.UI.Social.TavernBoard.UiTavernBoardPost>().Count(), author));
		}

		[Fact]
		public void Guild_TheCensusCancelGoesBackToTheGuildAndTheRosterButtonsOfAGuildLostWhileOpenDoNothing()
		{
			using ItemsTests.Playing playing = new ItemsTests.Playing();
			GameKernel kernel = CoreBusServices.Get<GameKernel>();
			LegacyClientGuildCache guild = playing.State.GuildCache;
			UiViewTavernGuilds View() => CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiViewTavernGuilds>();
			// Matches a button whose caption contains any of the given strings. For example,
			// "mote" matches any caption containing it.
			UiButton[] Buttons(params string[] captions) => View().Children.OfType<UiButton>().Where(b => captions.Any(b.Caption.Contains)).ToArray();
			// Clicks one pixel inside the button's top-left corner, so the point falls on the
			// button.
			void Click(UiButton button) => button.InvokeMouseClick(new Microsoft.Xna.Framework.Point(button.ScreenX + 1, button.ScreenY + 1), MouseButton.Left);
			playing.Send(new CmsgChangeLocation(EGameMode.InTavern));
			playing.Until(() => kernel.CurrentMode is ModeTavern);
			playing.Send(CmsgTavernGuildMessage.CreateNewGuild("Lanterns", "LNT", "We light the way."));
			playing.Until(() => guild.HasGuild && guild.Members.Count == 1);
			playing.Do(() => ((ModeTavern)kernel.CurrentMode).RequestSubmodeGuilds());
			playing.Until(() => View()?.IsInitialized == true);

			playing.Do(() => View().GuildCensusScreen_ShowPending());
			// Cancel on the pending census must lead back to the guild screen, which has a single
			// "All Guilds" button.
			playing.Do(() => Click(Buttons("Cancel").Single()));
			Assert.Single(playing.OnGameThread(() => Buttons("All Guilds")));

			playing.Do(() => View().GuildInfoScreen_ShowRoster());
			playing.Send(CmsgTavernGuildMessage.Leave()); // as a kick from another member would
			playing.Until(() => !guild.HasGuild);
			// The roster stays open after the guild is gone, and every matching button is clicked.
			// The test expects three such buttons.
			Assert.Equal(3, playing.OnGameThread(() =>
			{
				UiButton[] buttons = Buttons("Kick", "mote");
				Array.ForEach(buttons, Click);
				return buttons.Length;
			}));
		}

		[Fact]
		public void Chatroom_RestoredAfterTheBoardsShowsEachLineThatCameWhileAwayOnce()
		{
			using ItemsTests.Playing playing = new ItemsTests.Playing();
			GameKernel kernel = CoreBusServices.Get<GameKernel>();
			UiViewTavernChatroom Room() => CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiViewTavernChatroom>();
			int Count(string word) => Room().ChatroomTextList.GetAllEntries().Count(line => line.Contains(word));
			playing.Send(new CmsgChangeLocation(EGameMode.InTavern));
			playing.Until(() => kernel.CurrentMode is ModeTavern && Room()?.IsInitialized == true);
			// The line is raised through EventSink as if it came from Bob, with no packet
			// involved.
			playing.Do(() => EventSink.InvokeMessage(EMessageType.Speech, "Bob", "alpha"));
			playing.Until(() => Count("alpha") == 1);
			// The player menu's Complain answer: a line of the view's own, not of the chat cache.
			playing.Do(() => Room().ChatroomTextList.AddEntryHued("complaint", BELRIRA.Assets.Colors.ThiefRed));

			playing.Do(() => ((ModeTavern)kernel.CurrentMode).RequestSubmodeBoards());
			// Waits until the chatroom view is gone and the boards view is open, so the later
			// lines arrive while the room is away.
			playing.Until(() => Room() == null && CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiViewTavernBoards>() != null);
			string[] away = { "bravo", "charlie", "delta" };
			playing.Do(() => Array.ForEach(away, word => EventSink.InvokeMessage(EMessageType.Speech, "Bob", word)));
			playing.Do(() => ((ModeTavern)kernel.CurrentMode).RequestSubmodeChatroom());
			// The room counts as restored once delta, the last line sent while away, is shown.
			playing.Until(() => Room()?.IsInitialized == true && Count("delta") > 0);

			// Each word appears exactly once: alpha is not repeated by the restore, the view's own
			// complaint line survives, and each line from while away appears once.
			Assert.Equal(new[] { 1, 1, 1, 1, 1 }, playing.OnGameThread(() => new[] { "alpha", "complaint" }.Concat(away).Select(Count).ToArray()));
		}
	}
}
