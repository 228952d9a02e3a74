/*
 * The chat line under a chat history. It knows the type its line goes out as (MessageType) and,
 * for a whisper, to whom; the type shows as leading text ("[Party] ", "[To Name] "). A command
 * typed at the start of the line and ended with a space switches the type: /s say, /p party,
 * /g guild, /e or /me emote, /global, /r reply to the last whisper, /w NAME whisper to NAME. The
 * command leaves the line and goes to the view's switch-mode handler, which decides what is
 * allowed (ChatUtility.ChatEntry_OnSwitchMode calls SetMessage back and selects the history tab).
 * Enter (or Send) hands the line to the view's SendMessageHandler. The persistent entry stays
 * after sending; the modal one (the dungeon's chat with Settings.DungeonChatModal) closes after
 * sending and on Escape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Chat;

namespace BELRIRA.Legacy.Client.UI.Social
{
    internal class UiTextEntryChat : TextEntryMoveableCarat
    {
        internal delegate void SendMessageHandler(EMessageType msgType, string message, string whisperTarget);

        private readonly bool _IsPersistent;
        private readonly SendMessageHandler _OnSendMessage;
        private readonly Action<EMessageType, string> _OnSwitchMode;

        internal EMessageType MessageType { get; private set; } = EMessageType.Speech;

        internal string WhisperTarget { get; private set; }

        private UiTextEntryChat(int width, int height, bool isPersistent, SendMessageHandler onSendMessage, Action<EMessageType, string> onSwitchMode)
            : base(width, height, Color.White, 0, 0)
        {
            _IsPersistent = isPersistent;
            _OnSendMessage = onSendMessage;
            _OnSwitchMode = onSwitchMode;
            LeadingHtmlTag = "<span style='color: #000; font: default;'>";
            HueFill = Color.FromNonPremultiplied(224, 224, 224, 255);
            OnEdit = entry => TakeCommand();
            OnEnter = text => Send();
        }

        /// <summary>The entry that stays under the history (the tavern's, the dungeon's without modal chat).</summary>
        internal static UiTextEntryChat CreateChatEntryPersistentNonModal(int width, int height, Color hueEdge, bool isBeveled,
            SendMessageHandler onSendMessage, Action<EMessageType, string> onSwitchMode)
        {
            return new UiTextEntryChat(width, height, true, onSendMessage, onSwitchMode)
            {
                HueEdge = hueEdge,
                BevelAmount = isBeveled ? 1 : 0
            };
        }

        /// <summary>The dungeon's modal chat: opened over its frame by Enter or /, closed when sent.</summary>
        internal static UiTextEntryChat CreateChatEntryNonPersistantModal(int width, int height,
            SendMessageHandler onSendMessage, Action<EMessageType, string> onSwitchMode)
        {
            return new UiTextEntryChat(width, height, false, onSendMessage, onSwitchMode)
            {
                HueEdge = Colors.EdgeBlack
            };
        }

        internal override void Initialize()
        {
            base.Initialize();

            // Let the view match the history's tab to this entry's type, unless a line is in progress.
            if (Text.Length == 0)
                _OnSwitchMode?.Invoke(MessageType, WhisperTarget);
        }

        /// <summary>Sets the type (and whisper target) the line goes out as; a null text keeps the line.</summary>
        internal void SetMessage(EMessageType messageType, string text = null, string whisperTarget = null)
        {
            MessageType = messageType;
            WhisperTarget = messageType == EMessageType.Whisper ? whisperTarget ?? WhisperTarget : null;
            switch (messageType)
            {
                case EMessageType.Party: LeadingText = "[Party] "; break;
                case EMessageType.Guild: LeadingText = "[Guild] "; break;
                case EMessageType.Global: LeadingText = "[Global] "; break;
                case EMessageType.Emote: LeadingText = "[Emote] "; break;
                case EMessageType.Whisper: LeadingText = "[To " + WhisperTarget + "] "; break;
                default: LeadingText = string.Empty; break;
            }

            if (text != null)
            {
                Text = text;
                _HasSelection = false;
                if (_CaratIndex != -1)
                    _CaratIndex = Text.Length;
            }
        }

        internal void RestoreState(ChatEntryState state)
        {
            SetMessage(state.MessageType, state.MessageInProgress ?? string.Empty, state.WhisperTarget);
            UserInterface.KeyboardFocusControl = this;
        }

        internal void Send()
        {
            if (!string.IsNullOrWhiteSpace(Text))
                _OnSendMessage?.Invoke(MessageType, Text, WhisperTarget);
            Text = string.Empty;

            if (!_IsPersistent)
                Dispose();
        }

        protected override void KeyboardEventPress(InputEventKeyboard e)
        {
            if (!_IsPersistent && e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                Dispose();
                return;
            }

            base.KeyboardEventPress(e);
        }

        /// <summary>A line that is just a command and a space ("/p ", "/w Name ") switches the type.</summary>
        private void TakeCommand()
        {
            if (Text.Length < 3 || Text[0] != '/' || !Text.EndsWith(" "))
                return;

            string[] words = Text.Substring(1, Text.Length - 2).Split(' ');
            EMessageType type;
            string whisperTarget = null;
            switch (words[0].ToLowerInvariant())
            {
                case "s": case "say": type = EMessageType.Speech; break;
                case "p": case "party": type = EMessageType.Party; break;
                case "g": case "guild": type = EMessageType.Guild; break;
                case "e": case "me": case "emote": type = EMessageType.Emote; break;
                case "global": type = EMessageType.Global; break;
                case "r": case "reply": type = EMessageType.ClientOnly_WhisperReply; break;
                case "w": case "whisper":
                    if (words.Length != 2 || words[1].Length == 0)
                        return; // wait for the name
                    type = EMessageType.Whisper;
                    whisperTarget = words[1];
                    break;
                default: return;
            }
            if (words.Length != 1 && type != EMessageType.Whisper)
                return;

            Text = string.Empty;
            if (_OnSwitchMode != null)
                _OnSwitchMode(type, whisperTarget);
            else
                SetMessage(type, null, whisperTarget);
        }
    }
}
