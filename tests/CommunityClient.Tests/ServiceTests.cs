/*
 * Tests the client's handlers against a server the test plays itself. The constructor connects a
 * fresh ClientSession to a loopback listener and registers it on the bus, so the kernel's loop
 * calls its Slice. It also registers a fresh UserInterface and ClientState. Each fact writes
 * server packets into _Server, waits through KernelFixture.WaitFor for their effect, and reads the
 * client's replies from the same stream. Dispose puts the kernel's own client and UserInterface
 * back on the bus.
 */
extern alias server;

/*
 * The windows' and services' jobs through the client's own ClientPacketHandlers and ClientState: a
 * server of the test's own on this machine sends each packet in its layout, the client's handlers
 * take it, and what the client sends back is read from the connection. The client under test is the
 * one on the bus, so the kernel's loop takes its packets (Slice) as in the program, and the test
 * waits for their effects; windows open in a UserInterface of the test's own (the kernel keeps
 * drawing its own). The email window joins and removes an address on the stand-in game server; the
 * options' settings come back from settings.xml; the crash report the entry point leaves in Logs
 * goes out at the next login, once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BELRIRA;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Core.Input;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Systems.Achievements;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets;
using BELRIRA.Packets.Admin;
using BELRIRA.Tests;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	[Collection("Kernel")]
	public sealed class ServiceTests : IDisposable
	{
		private readonly NetworkTests.ClientSession _Session;
		private readonly TcpClient _Connection;
		private readonly NetworkStream _Server;
		private readonly ClientState _State;
		/// <summary>
		/// Field initializers run in order, so the kernel's UI and client are captured before the
		/// next line registers the test's UI and the constructor registers the session's client.
		/// </summary>
		private readonly UserInterface _KernelUi = CoreBusServices.Get<UserInterface>();
		private readonly ClientPacketHandlers _KernelClient = CoreBusServices.Get<ClientPacketHandlers>();
		private readonly UserInterface _Ui = CoreBusServices.Register(new UserInterface(new InputManager()), true);

		public ServiceTests()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// No login completes here, since the far side is the test's listener; the session only
			// starts its version step.
			_Session = new NetworkTests.ClientSession(((IPEndPoint)listener.LocalEndpoint).Port, 42, "alice", "secret1", false);
			_Connection = listener.AcceptTcpClient();
			listener.Stop();
			_Server = _Connection.GetStream();
			// Once registered, the kernel's loop pumps this client, so a test waits instead of
			// calling Until.
			CoreBusServices.Register(_Session.Client, true);
			// The kernel's loop has taken the connection (the version goes out) before a test sets hooks of its own.
			NetworkTests.Receive(_Server, OpCodes.CMSG_VERSION);
			// The ClientState is registered only after the version has been read, per the note
			// above.
			_State = CoreBusServices.Register(new ClientState(), true);
			// TestFonts are registered so the windows the tests open can draw their text.
			CoreBusAssets.Register(new UiTests.TestFonts());
		}

		public void Dispose()
		{
			// The order is state, then message boxes, then the session, which also restores the
			// EventSink hooks, then the socket, and last the kernel's client and UI back on the
			// bus.
			_State.Dispose();
			Msgbox.CloseAll();
			_Session.Dispose();
			_Connection.Dispose();
			CoreBusServices.Register(_KernelClient, true);
			CoreBusServices.Register(_KernelUi, true);
		}

		/// <summary>
		/// The kernel's loop handles the packet in its own time, so the sender waits for the
		/// condition instead of checking at once.
		/// </summary>
		private void Send(SendPacket packet, Func<bool> until)
		{
			NetworkTests.Send(_Server, packet);
			KernelFixture.WaitFor(until);
		}

		private static SendPacket Achievements(bool complete, params AchievementStatus[] statuses)
		{
			// Layout: the complete flag, a fixed byte 3, each status preceded by a 1, and a
			// closing 0.
			SendPacket update = new SendPacket(OpCodes.SMSG_ACHIEVEMENT_UPDATE);
			update._Stream.Write(complete);
			update._Stream.Write((byte)3);
			foreach (AchievementStatus status in statuses)
			{
				update._Stream.Write((byte)1);
				status.Serialize(update._Stream);
			}
			update._Stream.Write((byte)0);
			return update;
		}

		[Fact]
		public void AchievementUpdate_AWholeListReplacesTheCharactersAndAnUpdateReplacesByID()
		{
			// A complete update with IDs 7 and 8 replaces the list. The partial update for 7 then
			// leaves the order 8, 7, so the updated status is placed after the others.
			Send(Achievements(true, new AchievementStatus(false, 7) { EventValue = 1 }, new AchievementStatus(false, 8)), () => _State.AchievementsCharacter.Count == 2);
			Send(Achievements(false, new AchievementStatus(false, 7) { EventValue = 3, IsUnlocked = true, UnlockTimeUtc = DateTime.UtcNow, UnlockPlayedTimeSeconds = 60 }), () => _State.AchievementsCharacter.Any(s => s.IsUnlocked));

			Assert.Equal(new uint[] { 8, 7 }, _State.AchievementsCharacter.Select(s => s.ID));
			AchievementStatus unlocked = _State.AchievementsCharacter.Last();
			// UnlockedDate is the date of UnlockTimeUtc, here today in UTC.
			Assert.Equal((3, 60f, DateTime.UtcNow.Date), (unlocked.EventValue, unlocked.UnlockPlayedTimeSeconds, unlocked.UnlockedDate));
		}

		[Fact]
		public void SpeedRun_TheServersTimeMakesTheCharacterEligibleAndTheClockRunsOnFromIt()
		{
			SendPacket data = new SendPacket(OpCodes.SMSG_SPEEDRUNDATA_RESPONSE);
			data._Stream.Write(true);
			data._Stream.Write(false);
			// The next fields are the 90 seconds already played, as float bits, and a start ten
			// seconds ago. The clock then reads about 90 + 10 = 100 seconds, which is why 100 to
			// 110 is allowed.
			data._Stream.Write(BitConverter.SingleToUInt32Bits(90f));
			data._Stream.Write(DateTime.UtcNow.AddSeconds(-10).ToBinary());
			Send(data, () => _State.IsSpeedRunEligibleSP);

			Assert.False(_State.IsSpeedRunEligibleMP);
			Assert.InRange(_State.SpeedRunTime.TotalSeconds, 100, 110);
		}

		[Fact]
		public void AccountNotes_TheNotesOpenTheirWindowAndItsNoteButtonAddsOne()
		{
			SendPacket notes = new SendPacket(OpCodes.SMSG_ACCOUNT_NOTE);
			// The client echoes this int back in its reply, as the note request checks.
			notes._Stream.Write(0x1234);
			notes._Stream.WriteAsciiPrefix("bob");
			notes._Stream.Write7BitInt(1);
			notes._Stream.Write7BitInt((int)EAccountAction.Warn);
			notes._Stream.WriteAsciiPrefix("spam");
			notes._Stream.WriteAsciiPrefix("shouting");
			notes._Stream.Write(DateTime.UtcNow.ToBinary());
			notes._Stream.Write(DateTime.UtcNow.ToBinary());
			notes._Stream.WriteAsciiPrefix("staff");
			Send(notes, () => _Ui.GetControlOrChildMatchingThisType<UiWindowAccountNotes>()?.Children.OfType<UiWindowAccountNote>().Any() == true);

			UiWindowAccountNotes window = _Ui.GetControlOrChildMatchingThisType<UiWindowAccountNotes>();
			Assert.Single(window.Children.OfType<UiWindowAccountNote>());
			// The button is found by a caption ending in Note.
			Button note = window.Children.OfType<Button>().First(b => b.Caption.EndsWith("Note"));
			note.InvokeMouseClick(note.AreaScreen.Center, MouseButton.Left);

			PacketReader add = NetworkTests.Receive(_Server, OpCodes.CMSG_ACCOUNT_NOTE);
			// The reply carries the same int, the Add request and the Note action.
			Assert.Equal((0x1234, (byte)EAccountNoteRequest.Add, (int)EAccountAction.Note), (add.ReadInt(), add.ReadByte(), add.Read7BitInt()));
		}

		[Fact]
		public void Prompt_OKSendsThePromptsIDAndSerialWithTheTextEntered()
		{
			SendPacket prompt = new SendPacket(OpCodes.SMSG_PROMPT_SHOW);
			prompt._Stream.Write(5);
			prompt._Stream.Write(0x1234);
			prompt._Stream.WriteAsciiPrefix("Your name?");
			// This is the prompt's starting text. Returning with an empty string still sends it
			// back as the answer.
			prompt._Stream.WriteAsciiPrefix("Ann");
			prompt._Stream.Write7BitInt(20);
			Send(prompt, () => _Ui.GetControlOrChildMatchingThisType<AMsgbox>() != null);

			_Ui.GetControlOrChildMatchingThisType<AMsgbox>().KeyboardReturn(0, string.Empty);

			PacketReader answer = NetworkTests.Receive(_Server, OpCodes.CMSG_PROMPT_RESPONSE);
			Assert.Equal((5, 0x1234, "Ann"), (answer.ReadInt(), answer.ReadInt(), answer.ReadAsciiPrefix()));
		}

		[Fact]
		public void ContextMenu_TheServersMenuSendsTheChosenItemBackAndADisabledOneCannotBeChosen()
		{
			SendPacket show = new SendPacket(OpCodes.SMSG_CONTEXT_MENU_SHOW);
			new ContextMenu("Sword", 0x40000009) { MenuIdentifier = 3 }.AddMenuItem(new ContextMenuItem("Use", 0)).AddMenuItem(new ContextMenuItem("Sell", 1, false)).Serialize(show._Stream);
			// The menu is serialized, then read back through the client's SmsgShowContextMenu from
			// the compiled bytes with the header cut off.
			ContextMenu menu = new SmsgShowContextMenu(new PacketReader(show.Compile()[SendPacket.HeaderSize..])).Menu;

			AControl window = UiWindowToolTipContextMenu.Show(menu, 0, 0, 0);
			window.Update(0, 0);
			LabelClickable[] items = window.Children.OfType<LabelClickable>().ToArray();
			Assert.False(items[1].IsEnabled);
			items[0].InvokeMouseClick(items[0].AreaScreen.Center, MouseButton.Left);

			PacketReader click = NetworkTests.Receive(_Server, OpCodes.CMSG_CONTEXT_MENU_CLICK);
			// The click carries the menu identifier, the menu's serial, and the index 0 of the
			// item chosen.
			Assert.Equal((3, 0x40000009, 0), (click.ReadInt(), click.ReadInt(), click.Read7BitInt()));
		}

		[Fact]
		public void LocalizedMessage_GoesToTheChatAndAMissingIndexIsReportedToTheServer()
		{
			// The packs give the client localized strings. Index 123456 has none, so the client
			// both shows the message and reports the index missing.
			CoreBusServices.Register(LoginTests.Packs.Value, true);
			LegacyClientChatCache chat = new LegacyClientChatCache();
			try
			{
				SendPacket message = new SendPacket(OpCodes.SMSG_MESSAGE_LOCALIZED);
				message._Stream.Write7BitInt((int)EMessageType.Speech);
				message._Stream.Write7BitInt(123456);
				message._Stream.Write7BitInt(1);
				message._Stream.WriteAsciiPrefix("Ann");
				// markHandled false keeps the poll from consuming the message.
				Send(message, () => chat.PollForNewMessages(new[] { EMessageType.Speech }, markHandled: false).Any());

				PacketReader missing = NetworkTests.Receive(_Server, OpCodes.CMSG_LOCALIZATION_MISSING);
				Assert.Equal((123456, false), (missing.Read7BitInt(), missing.ReadBool()));
			}
			finally
			{
				chat.Dispose();
				CoreBusServices.Unregister<BELRIRA.Core.FileSystem.LPKFileSystem>(false);
			}
		}

		[Fact]
		public void Kick_ABanShowsItsMessageWhichAClickCloses()
		{
			SendPacket kick = new SendPacket(OpCodes.SMSG_KICK);
			// The reason goes out as a 16-bit value.
			kick._Stream.Write((short)DisconnectReason.ClientBanned);
			Send(kick, () => _Session.Disconnected == DisconnectReason.ClientBanned);

			AMsgbox box = _Ui.GetControlOrChildMatchingThisType<AMsgbox>();
			box.InvokeMouseClick(box.AreaScreen.Center, MouseButton.Left);
			// A click on the ban message closes it.
			Assert.True(box.IsDisposed);
		}

		[Fact]
		public void CrashReport_TheExceptionFileGoesToTheServerAtTheNextLoginOnce()
		{
			Tracer.LogToExceptionFile("System.Exception: boom");
			// Single requires this to be the only exception file in the logs.
			string file = Directory.GetFiles(Platform.PathLocalLogs, "trace-exception-*.txt").Single();

			_Session.Client.SendStackTraces();
			// The second call finds no file, since the first removed it, and the file's absence is
			// asserted below.
			_Session.Client.SendStackTraces();

			PacketReader report = NetworkTests.Receive(_Server, OpCodes.CMSG_CLIENT_STACK_TRACE);
			Assert.Equal((Path.GetFileName(file), "System.Exception: boom"), (report.ReadAsciiPrefix(), report.ReadAsciiPrefix()));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void Email_AnAddressThatIsNotBareIsRefusedOnceThenJoinAndRemoveReachTheAccount()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			// This fact uses a real GameServer and a session of its own, registered in place of
			// the fixture's client for the account requests.
			using var session = new NetworkTests.ClientSession(standIn.Port, 42, "erin", "secret1", true);
			session.Until(() => session.SelectGameAllowed);
			CoreBusServices.Register(session.Client, true);
			CoreBusServices.Register(LoginTests.Packs.Value, true);
			try
			{
				int answers = 0;
				// Each account data answer bumps the counter, and Open waits for a new one after
				// Initialize so the window holds the account's data.
				Action<BELRIRA.Packets.Account.SmsgAccountDataResponse> answered = p => answers++;
				EventSink.AccountDataReceived += answered;
				UiWindowEmailPrompt window = null;
				void Open()
				{
					UiWindowEmailPrompt.Show(null);
					window = _Ui.GetControlOrChildMatchingThisType<UiWindowEmailPrompt>();
					int before = answers;
					window.Initialize();
					KernelFixture.WaitFor(() => answers > before);
				}
				void Submit(string address, int x)
				{
					if (address != null)
						window.Children.OfType<TextEntry>().Single().Text = address;
					// Buttons are chosen by their x on the bottom row. Judging by the account's
					// email after each click, the one at 100 joins the address and the one at 141
					// removes it.
					Button button = window.Children.OfType<Button>().Single(b => !b.IsDisposed && b.X == x && b.Y == window.Height - 18);
					button.InvokeMouseClick(button.AreaScreen.Center, MouseButton.Left);
				}

				Open();
				// An address with a display name is refused with a message box, and the bare
				// address is then stored on the account.
				Submit("Erin <erin@example.com>", 100);
				Assert.NotNull(_Ui.GetControlOrChildMatchingThisType<AMsgbox>());
				Submit("erin@example.com", 100);
				KernelFixture.WaitFor(() => standIn.Accounts["erin"].Email == "erin@example.com");

				Open();
				// Reopening the window shows the stored address.
				Assert.Equal("erin@example.com", window.Children.OfType<TextEntry>().Single().Text);
				Submit(null, 141);
				KernelFixture.WaitFor(() => standIn.Accounts["erin"].Email == string.Empty);
				EventSink.AccountDataReceived -= answered;
			}
			finally
			{
				CoreBusServices.Unregister<BELRIRA.Core.FileSystem.LPKFileSystem>(false);
			}
		}

		[Fact]
		public void Options_TheVolumesSoundtrackScaleAndChatModeComeBackFromSettingsXml()
		{
			// The current settings are kept so the finally block can restore and save them for
			// later tests.
			var saved = (Settings.MusicVolume, Settings.SoundEffectsVolume, Settings.UseNewSoundtrack, Settings.ScaleFactor, Settings.DungeonChatModal);
			try
			{
				(Settings.MusicVolume, Settings.SoundEffectsVolume, Settings.UseNewSoundtrack, Settings.ScaleFactor, Settings.DungeonChatModal) = (12, 34, !saved.UseNewSoundtrack, 1f, !saved.DungeonChatModal);
				// After the changed values are saved, the originals are put back in memory. Load
				// then brings the changed values back only if they came from settings.xml.
				Settings.Save();
				(Settings.MusicVolume, Settings.SoundEffectsVolume, Settings.UseNewSoundtrack, Settings.ScaleFactor, Settings.DungeonChatModal) = saved;
				Settings.Load();

				Assert.Equal((12, 34, !saved.UseNewSoundtrack, 1f, !saved.DungeonChatModal), (Settings.MusicVolume, Settings.SoundEffectsVolume, Settings.UseNewSoundtrack, Settings.ScaleFactor, Settings.DungeonChatModal));
			}
			finally
			{
				(Settings.MusicVolume, Settings.SoundEffectsVolume, Settings.UseNewSoundtrack, Settings.ScaleFactor, Settings.DungeonChatModal) = saved;
				Settings.Save();
			}
		}
	}
}
