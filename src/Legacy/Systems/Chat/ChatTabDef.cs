/*
 * One tab of a chat history list: its name (used to select it, and shown on the tab unless the tab
 * has a numbered string for its name, Name, which is -1 when it has none), the message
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
        internal readonly int Name;
        internal readonly EMessageType[] Types;
        internal readonly EMessageType DefaultMessageType;
        internal readonly bool FilterTavernMessages;

        internal ChatTabDef(string nameApi, int name, EMessageType defaultMessageType, bool filterTavernMessages, params EMessageType[] types)
        {
            NameAPI = nameApi;
            Name = name;
            DefaultMessageType = defaultMessageType;
            FilterTavernMessages = filterTavernMessages;
            Types = types;
        }
    }
}
