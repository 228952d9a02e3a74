/*
 * The chat cache's rules that the chat views rest on (each type's history limit, a poll hands out
 * only the new messages of the asked types, the whisper reply target) and the monster a battle
 * state packet carries, read through SmsgBattleState as the packet handlers do.
 */
using System.IO;
using System.Linq;
using BELRIRA;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets.Dungeon.Battle;
using Xunit;

namespace CommunityClient.Tests
{
	public class ChatTests
	{
		[Fact]
		public void EachTypeKeepsItsNewestMessagesUpToTheHistoryLimit()
		{
			int savedLimit = Settings.MaxChatMessagesSavedInHistory;
			Settings.MaxChatMessagesSavedInHistory = 3;
			LegacyClientChatCache cache = new LegacyClientChatCache();
			try
			{
				EventSink.InvokeMessage(EMessageType.Guild, "Ann", "g");
				for (int i = 1; i <= 5; i++)
					EventSink.InvokeMessage(EMessageType.Speech, "Bob", "s" + i);

				string[] texts = cache.PollForNewMessages(new[] { EMessageType.Speech, EMessageType.Guild }).Select(m => m.Text).ToArray();
				Assert.Equal(new[] { "g", "s3", "s4", "s5" }, texts);
			}
			finally
			{
				cache.Dispose();
				Settings.MaxChatMessagesSavedInHistory = savedLimit;
			}
		}

		[Fact]
		public void APollHandsOutOnlyNewMessagesOfTheAskedTypesUntilTheHandledStateIsReset()
		{
			LegacyClientChatCache cache = new LegacyClientChatCache();
			try
			{
				EventSink.InvokeMessage(EMessageType.Speech, "Bob", "hello");
				EventSink.InvokeMessage(EMessageType.Party, "Ann", "follow me");

				Assert.Equal(new[] { "hello" }, cache.PollForNewMessages(new[] { EMessageType.Speech }).Select(m => m.Text));
				Assert.Empty(cache.PollForNewMessages(new[] { EMessageType.Speech }));
				Assert.Equal(new[] { "follow me" }, cache.PollForNewMessages(new[] { EMessageType.Speech, EMessageType.Party }).Select(m => m.Text));

				cache.ResetChatMessageHandledState();
				Assert.Equal(2, cache.PollForNewMessages(new[] { EMessageType.Speech, EMessageType.Party }).Count());
			}
			finally
			{
				cache.Dispose();
			}
		}

		[Fact]
		public void TheReplyTargetIsTheLastPlayerWhoWhispered()
		{
			LegacyClientChatCache cache = new LegacyClientChatCache();
			try
			{
				EventSink.InvokeMessage(EMessageType.Whisper, "Ann", "psst");
				EventSink.InvokeMessage(EMessageType.Speech, "Bob", "hi all");
				EventSink.InvokeMessage(EMessageType.Whisper, string.Empty, "no sender");

				Assert.Equal("Ann", cache.LastWhisperReceivedFrom);
			}
			finally
			{
				cache.Dispose();
			}
		}

		[Fact]
		public void TheBattleStateGivesEachMonsterGroupItsNameCountTileHealthAndPortrait()
		{
			MemoryStream stream = new MemoryStream();
			BinaryFileWriter writer = new BinaryFileWriter(stream);
			writer.Write((byte)0);                    // not a champion battle
			writer.Write((byte)1);                    // a monster group
			writer.Write(0x40000007);
			writer.WriteAsciiPrefix("Goblin");
			writer.WriteAsciiPrefix("Goblins");
			writer.Write((ushort)3);                  // count
			writer.Write((byte)4);                    // tile
			writer.Write((ushort)75);                 // health %
			writer.Write((byte)EPortraitType.Picture);
			writer.Write((ushort)451);
			writer.Write((ushort)12);
			writer.Write7BitInt(0);                   // no buffs
			writer.Write((byte)0);                    // end

			GenericMonster monster = new SmsgBattleState(new PacketReader(stream.ToArray())).Monsters.Single();

			Assert.Equal((Serial)0x40000007, monster.Serial);
			Assert.Equal(("3 Goblins", 3, 4, (ushort)75), (monster.Name, monster.Count, monster.BattleTile, monster.BattleHealthAsPercent));
			Assert.Equal(new ushort[] { 451, 12 }, monster.Appearance.Data);
			Assert.False(monster.IsDead);

			monster.SetCount(0);
			Assert.True(monster.IsDead);
		}
	}
}
