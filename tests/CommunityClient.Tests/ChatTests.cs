/*
 * The chat cache's rules that the chat views rest on (each type's history limit, a poll hands out
 * only the new messages of the asked types, the whisper reply target).
 */
using System.Linq;
using BELRIRA;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Chat;
using Xunit;

namespace CommunityClient.Tests
{
	public class ChatTests
	{
		[Fact]
		public void EachTypeKeepsItsNewestMessagesUpToTheHistoryLimit()
		{
			// The history limit is a static setting, so the test saves it and puts it back in
			// finally; otherwise a limit of 3 would carry over into whatever test runs next.
			int savedLimit = Settings.MaxChatMessagesSavedInHistory;
			Settings.MaxChatMessagesSavedInHistory = 3;
			LegacyClientChatCache cache = new LegacyClientChatCache();
			try
			{
				EventSink.InvokeMessage(EMessageType.Guild, "Ann", "g");
				// With a limit of 3, the five speech messages keep only s3, s4 and s5, while the
				// one guild message is kept under its own type's limit. The poll lists them in
				// arrival order, not in the order the types were asked for, so "g" comes first.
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
				// "hello" was handed out by the first poll, so nothing new is left for speech. The
				// party message was never asked for, so it stays new and comes out on the third
				// poll.
				Assert.Empty(cache.PollForNewMessages(new[] { EMessageType.Speech }));
				Assert.Equal(new[] { "follow me" }, cache.PollForNewMessages(new[] { EMessageType.Speech, EMessageType.Party }).Select(m => m.Text));

				// Resetting marks every kept message as unhandled again, so the next poll hands
				// out both.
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
				// Neither a speech message nor a whisper with an empty sender moves the reply
				// target, so it stays on Ann.
				EventSink.InvokeMessage(EMessageType.Whisper, string.Empty, "no sender");

				Assert.Equal("Ann", cache.LastWhisperReceivedFrom);
			}
			finally
			{
				cache.Dispose();
			}
		}
	}
}
