/*
 * One line of chat as the client received or made it: its type, the sender's name (empty for
 * system and flavor text), the text, and the class colour a speech or emote line is drawn in (-1
 * for none). EventSink.InvokeMessage builds one for every message; LegacyClientChatCache keeps it
 * and marks it Handled once a chat view has taken it.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Systems.Chat
{
    internal class ChatMessage
    {
        internal readonly EMessageType MessageType;
        internal readonly string Name;
        internal readonly string Text;
        internal readonly sbyte ClassColorOverride;

        /// <summary>Set by the chat cache when a view has taken this message.</summary>
        internal bool Handled;

        internal ChatMessage(EMessageType messageType, string name, string text, sbyte classColorOverride)
        {
            MessageType = messageType;
            Name = name;
            Text = text;
            ClassColorOverride = classColorOverride;
        }
    }
}
