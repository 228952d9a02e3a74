/*
 * One tab of a chat history list: its name (shown on the tab and used to select it), the message
 * types it shows, the type the chat entry switches to when the tab is chosen and the entry's type
 * is not among them, and whether it leaves out what was said in the tavern. ChatTabSets holds the
 * tabs of the dungeon and of the tavern chatroom.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Systems.Chat
{
    internal class ChatTabDef
    {
        internal readonly string NameAPI;
        internal readonly EMessageType[] Types;
        internal readonly EMessageType DefaultMessageType;
        internal readonly bool FilterTavernMessages;

        internal ChatTabDef(string nameApi, EMessageType defaultMessageType, bool filterTavernMessages, params EMessageType[] types)
        {
            NameAPI = nameApi;
            DefaultMessageType = defaultMessageType;
            FilterTavernMessages = filterTavernMessages;
            Types = types;
        }
    }
}
