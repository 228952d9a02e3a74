/*
 * Switches the chat text entry between message modes and keeps it in step with the chat history
 * tabs. ChatMode_OnSwitch and ChatEntry_OnSwitchMode both take a requested type and turn away
 * modes the player can't use: party when it is not allowed, and guild when ClientState reports no
 * guild. They map a whisper reply onto the last whisperer held in ClientState's chat cache, set
 * the entry, then ask the history list for the best tab. ChatHistory_OnSwitchTab works the other
 * way, adjusting the entry to suit a newly selected tab. ChatEntryState is a small immutable
 * record of an entry's type, unsent text and whisper target.
 */
using System;
using System.Linq;

using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.UI.Social;

namespace BELRIRA.Legacy.Systems.Chat
{
    /// <summary>Holds the current state of a ChatTextEntryWithPreferredSendMessageType and if it is running or not</summary>
    class ChatEntryState
    {
        internal readonly EMessageType MessageType;
        internal readonly string MessageInProgress;
        internal readonly string WhisperTarget;

        /// <summary>
        /// Text and whisper target default to null, so a state can be built from the message type
        /// alone.
        /// </summary>
        public ChatEntryState(EMessageType msgType, string msgInProgress = null, string whisperTarget = null)
        {
            MessageType = msgType;
            MessageInProgress = msgInProgress;
            WhisperTarget = whisperTarget;
        }
    }

    static class ChatUtility
    {
        /// <summary>
        /// Has the same shape as ChatEntry_OnSwitchMode, so that method can be bound to it.
        /// </summary>
        internal delegate void ChatEntrySwitchModeHandler(UiTextEntryChat entry, UiListText history, EMessageType msgType, string whisperTarget, bool allowPartyMode);
        internal delegate void ChatHistorySwitchTabHandler(ChatTabDef tab, GetChatEntryHandler entry);
        
        /// <summary>
        /// The flag asks for an entry to be created if none exists; ChatHistory_OnSwitchTab passes
        /// false and treats a null result as no entry box.
        /// </summary>
        internal delegate UiTextEntryChat GetChatEntryHandler(bool alwaysCreate);

        /// <summary>Common processing when the user wants to switch to a new chat mode</summary>
        /// <param name="preferredType"></param>
        internal static void ChatMode_OnSwitch(UiTextEntryChat chatEntry, UiListText chatList, EMessageType preferredType, EMessageType[] modeTypes, bool allowParty)
        {
            // A whisper reply skips this check, because its target comes from the chat cache
            // rather than from the current mode.
            if (preferredType != EMessageType.ClientOnly_WhisperReply)
            {
                // Stays in the current mode when it already covers the request (the mode is listed
                // in modeTypes or equals preferredType), when party is requested without
                // allowParty, or when guild is requested while ClientState is missing or reports
                // no guild.
                if(((modeTypes != null && modeTypes.Contains(chatEntry.MessageType)) ||
                   chatEntry.MessageType == preferredType) ||
                   (preferredType == EMessageType.Party && !allowParty) ||
                   (preferredType == EMessageType.Guild && !(CoreBusServices.Get<ClientState>(false)?.PlayerInGuild ?? false)))
                {//Already in a mode that handles all these modes
                    // Re-applies the current type and typed text so the entry keeps both its mode
                    // and its content; the history tab is not switched on this path.
                    chatEntry.SetMessage(chatEntry.MessageType, chatEntry.Text);
                    return;
                }
            }

            //Switch the entry mode
            bool switchingHistoryTab = true;
            // Types not listed here leave the entry unchanged but still switch the tab. The tab is
            // chosen from preferredType itself, so a reply asks for the tab suited to
            // ClientOnly_WhisperReply.
            switch (preferredType)
            {
                case EMessageType.Speech:
                    chatEntry?.SetMessage(EMessageType.Speech);
                    break;
                case EMessageType.Party:
                    chatEntry?.SetMessage(EMessageType.Party);
                    break;
                case EMessageType.Emote:
                    chatEntry?.SetMessage(EMessageType.Emote);
                    break;
                case EMessageType.Guild:
                    chatEntry?.SetMessage(EMessageType.Guild);
                    break;
                case EMessageType.Global:
                    chatEntry?.SetMessage(EMessageType.Global);
                    break;
                case EMessageType.Whisper:
                    // There is no target here, so the entry stays in speech with the "/w " command
                    // prefix, for the user to type a name after it.
                    chatEntry?.SetMessage(EMessageType.Speech, "/w ");
                    break;
                case EMessageType.ClientOnly_WhisperReply:
                    // Passes true, unlike the guild check above, so ClientState is expected to
                    // exist on this path.
                    ClientState state = CoreBusServices.Get<ClientState>(true);
                    string whisperReplyTo = state.ChatCache.LastWhisperReceivedFrom;
                    if (!string.IsNullOrEmpty(whisperReplyTo))
                        chatEntry?.SetMessage(EMessageType.Whisper, null, whisperReplyTo);
                    else
                    {
                        // With nobody to reply to, a system notice goes to the history and the tab
                        // is left as it is.
                        chatList.AddMessageChat(new ChatMessage(EMessageType.System_NotPersistedBetweenModes, string.Empty, AutoLocalizeNumbers.Localize(LocIdx.CantReplyWithNoWhisper), 0));
                        switchingHistoryTab = false;
                    }
                    break;
            }
            
            //Switch history tab
            if (switchingHistoryTab)
                chatList.SwitchToBestTabForThisMsgType(preferredType);
        }

        /// <summary>Sets the TextEntryChat to the current mode</summary>
        internal static void ChatEntry_OnSwitchMode(UiTextEntryChat entry, UiListText history, EMessageType msgType, string whisperTarget, bool allowPartyMode)
        {
            EMessageType msgTypeToUse = msgType;
            // A disallowed party request falls back to the entry's current type, or to Speech if
            // that type is itself Party. Example: the entry is in Emote and Party is requested
            // with allowPartyMode false, so Emote is kept.
            if (msgTypeToUse == EMessageType.Party && !allowPartyMode)//Party is not allowed
                msgTypeToUse = entry.MessageType == EMessageType.Party ? EMessageType.Speech : entry.MessageType;//Party is not allowed when in another chat room
            // Guild gets the same fallback when ClientState is missing or reports no guild.
            if (msgTypeToUse == EMessageType.Guild)
                if(!(CoreBusServices.Get<ClientState>(false)?.PlayerInGuild ?? false))//Guild is not allowed.  
                    msgTypeToUse = entry.MessageType == EMessageType.Guild ? EMessageType.Speech : entry.MessageType;

            EMessageType type = msgTypeToUse;
            if(type == EMessageType.ClientOnly_WhisperReply)
            {
                // A reply becomes an ordinary whisper to the last sender, so the switch below and
                // the tab choice both see Whisper, not ClientOnly_WhisperReply.
                string whisperReplyTo = CoreBusServices.Get<ClientState>(true).ChatCache.LastWhisperReceivedFrom;
                if (string.IsNullOrEmpty(whisperReplyTo))
                {
                    history.AddMessageChat(new ChatMessage(EMessageType.System_NotPersistedBetweenModes, string.Empty, AutoLocalizeNumbers.Localize(LocIdx.CantReplyWithNoWhisper), 0));
                    // Returns before any entry or tab change.
                    return;
                }
                type = EMessageType.Whisper;
                whisperTarget = whisperReplyTo;
            }

            bool switchingHistoryTab = true;
            switch (type)
            {
                case EMessageType.Speech:
                    entry.SetMessage(EMessageType.Speech);
                    break;
                case EMessageType.Party:
                    entry.SetMessage(EMessageType.Party);
                    break;
                case EMessageType.Emote:
                    entry.SetMessage(EMessageType.Emote);
                    break;
                case EMessageType.Guild:
                    entry.SetMessage(EMessageType.Guild);
                    break;
                case EMessageType.Global:
                    entry.SetMessage(EMessageType.Global);
                    break;
                case EMessageType.Whisper:
                    // A given or replied-to target opens a real whisper with empty text; without a
                    // target the entry falls back to speech with the "/w " prefix.
                    if (string.IsNullOrEmpty(whisperTarget))
                        entry.SetMessage(EMessageType.Speech, "/w ");//Command Prefix
                    else
                        entry.SetMessage(EMessageType.Whisper, string.Empty, whisperTarget);
                    break;
            }

            // switchingHistoryTab is never cleared in this method, so every path that reaches here
            // switches the tab.
            if (switchingHistoryTab)
                history.SwitchToBestTabForThisMsgType(type);
        }

        /// <summary>Used when the tab changes via user interaction or otherwise, this will update the display type of the entry appropriately</summary>
        internal static void ChatHistory_OnSwitchTab(UiListText history, GetChatEntryHandler getEntry)
        {
            // Passing false means no entry is created just to be adjusted.
            UiTextEntryChat entry = getEntry.Invoke(false);
            if (entry == null)
                return;//No entry box, nothing to adjust
            //What do we want the entry to be set to?
            ChatTabDef ourTab = history.SelectedTab.Definition;
            // Keeps the entry's mode when the selected tab shows it, and otherwise uses the tab's
            // default. Example: the entry is in Guild and the tab's types are Speech and Emote
            // with default Speech, so the entry becomes Speech.
            EMessageType preferredMode = entry.MessageType;
            if (!ourTab.Types.Contains(preferredMode))
                preferredMode = ourTab.DefaultMessageType;
            //
            if (entry.MessageType == preferredMode)
                return;
            //Switch messages
            switch (preferredMode)
            {
                // A preferred type outside these cases leaves the entry unchanged.
                case EMessageType.Speech:
                    entry.SetMessage(EMessageType.Speech);
                    break;
                case EMessageType.Party:
                    entry.SetMessage(EMessageType.Party);
                    break;
                case EMessageType.Emote:
                    entry.SetMessage(EMessageType.Emote);
                    break;
                case EMessageType.Guild:
                    entry.SetMessage(EMessageType.Guild);
                    break;
                case EMessageType.Global:
                    entry.SetMessage(EMessageType.Global);
                    break;
                case EMessageType.Whisper:
                    entry.SetMessage(EMessageType.Speech, "/w ");
                    break;
            }
        }
    }
}
