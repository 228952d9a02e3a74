/*
 * The client's store of chat, owned by ClientState. Every message EventSink raises lands here, in
 * the order it came; each message type keeps at most Settings.MaxChatMessagesSavedInHistory of
 * its own, the oldest going first. A chat view polls every frame for the messages of the types its
 * selected tab shows that it has not taken yet, and gets at most the last
 * Settings.MaxChatMessagesSavedInSingleView of them; a taken message is marked handled.
 * ResetChatMessageHandledState hands everything out again (a new view, or a tab switch that
 * cleared the list). The cache also remembers who last whispered to the player (the /r target),
 * and, between the dungeon's views (explore, combat), the selected tab and the chat entry's
 * unsent line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Social;

namespace BELRIRA.Legacy.Systems.Chat
{
    internal class LegacyClientChatCache
    {
        private readonly List<ChatMessage> _Messages = new List<ChatMessage>();
        private string _SavedTabNameApi;
        private ChatEntryState _SavedEntryState;

        internal string LastWhisperReceivedFrom { get; private set; }

        internal LegacyClientChatCache()
        {
            EventSink.MessageReceived += EventSink_MessageReceived;
        }

        internal void Dispose()
        {
            EventSink.MessageReceived -= EventSink_MessageReceived;
        }

        private void EventSink_MessageReceived(ChatMessage msg)
        {
            lock (_Messages)
            {
                if (msg.MessageType == EMessageType.Whisper && !string.IsNullOrEmpty(msg.Name))
                    LastWhisperReceivedFrom = msg.Name;

                int ofThisType = _Messages.Count(m => m.MessageType == msg.MessageType);
                if (ofThisType >= Settings.MaxChatMessagesSavedInHistory)
                    _Messages.Remove(_Messages.First(m => m.MessageType == msg.MessageType));
                _Messages.Add(msg);
            }
        }

        /// <summary>The messages of these types not taken yet, oldest first, at most a view's worth.</summary>
        internal IEnumerable<ChatMessage> PollForNewMessages(EMessageType[] msgTypes, bool markHandled = true)
        {
            if (msgTypes == null)
                return Array.Empty<ChatMessage>();

            lock (_Messages)
            {
                List<ChatMessage> news = _Messages.Where(m => !m.Handled && msgTypes.Contains(m.MessageType)).ToList();
                if (markHandled)
                    news.ForEach(m => m.Handled = true);
                return news.Skip(Math.Max(0, news.Count - Settings.MaxChatMessagesSavedInSingleView)).ToList();
            }
        }

        /// <summary>The messages of these types already taken.</summary>
        internal ChatMessage[] GetHandledMessages(EMessageType[] msgTypes)
        {
            lock (_Messages)
                return _Messages.Where(m => m.Handled && msgTypes.Contains(m.MessageType)).ToArray();
        }

        internal void ResetChatMessageHandledState()
        {
            lock (_Messages)
                _Messages.ForEach(m => m.Handled = false);
        }

        /// <summary>Forgets every message, or, at a change of mode, only those not kept between modes.</summary>
        internal void ClearAllMessages(bool notPersistedOnly = false)
        {
            lock (_Messages)
                _Messages.RemoveAll(m => !notPersistedOnly || m.MessageType == EMessageType.System_NotPersistedBetweenModes);
        }

        /// <summary>Keeps the selected tab and the entry's unsent line while one dungeon view gives way to another.</summary>
        internal void SaveChatState(UiListText history, ChatUtility.GetChatEntryHandler getChatEntry)
        {
            _SavedTabNameApi = history?.SelectedTab?.Definition.NameAPI;
            UiTextEntryChat entry = getChatEntry(false);
            _SavedEntryState = entry == null ? null : new ChatEntryState(entry.MessageType, entry.Text, entry.WhisperTarget);
        }

        /// <summary>Selects the saved tab (the first one when none is saved), which refills the list, and restores the entry.</summary>
        internal void RestoreChatState(UiListText history, ChatUtility.GetChatEntryHandler getChatEntry)
        {
            history.SelectTabByNameApi(_SavedTabNameApi ?? history.TabDefs.First().NameAPI);
            if (_SavedEntryState != null)
                getChatEntry(false)?.RestoreState(_SavedEntryState);
        }

        internal void ClearChatState()
        {
            _SavedTabNameApi = null;
            _SavedEntryState = null;
        }
    }
}
