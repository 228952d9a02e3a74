/*
 * The tabs over the chat history: the dungeon's (everything, under the dungeon's chat name; talk;
 * combat) and the tavern chatroom's (everything, under the global chat name; guild; whispers). A message type the user switches to selects the tab
 * with the fewest types that shows it (UiListText.SwitchToBestTabForThisMsgType).
 */
using System.Linq;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Legacy.Systems.Chat
{
    internal static class ChatTabSets
    {
        private static readonly EMessageType[] _Talk =
        {
            EMessageType.Speech, EMessageType.Emote, EMessageType.Party, EMessageType.Guild, EMessageType.Whisper,
            EMessageType.Global, EMessageType.System, EMessageType.System_NotPersistedBetweenModes,
        };

        private static readonly EMessageType[] _Combat =
        {
            EMessageType.Combat, EMessageType.Combat_Harmful, EMessageType.Combat_Beneficial,
            EMessageType.HealthRestore_Blue, EMessageType.ManaRestore_Purple,
        };

        private static readonly EMessageType[] _Other =
        {
            EMessageType.Flavor, EMessageType.Achievement_Yellow, EMessageType.Guild_Achievement_Yellow,
            EMessageType.Party_Achievement_Yellow,
        };

        internal static readonly ChatTabDef[] DungeonSet =
        {
            new ChatTabDef("All", LocIdx.ChatNameDungeon, EMessageType.Speech, false, Join(_Talk, _Combat, _Other)),
            new ChatTabDef("Chat", LocIdx.ChatNameChat, EMessageType.Party, true, _Talk),
            new ChatTabDef("Combat", -1, EMessageType.Party, true, Join(_Combat, _Other)),
        };

        internal static readonly ChatTabDef[] TavernSet =
        {
            new ChatTabDef("All", LocIdx.ChatNameGlobal, EMessageType.Speech, false, Join(_Talk, _Other)),
            new ChatTabDef("Guild", LocIdx.ChatNameGuild, EMessageType.Guild, true,
                EMessageType.Guild, EMessageType.Guild_Achievement_Yellow, EMessageType.System, EMessageType.System_NotPersistedBetweenModes),
            new ChatTabDef("Whisper", -1, EMessageType.Whisper, true,
                EMessageType.Whisper, EMessageType.System, EMessageType.System_NotPersistedBetweenModes),
        };

        private static EMessageType[] Join(params EMessageType[][] sets)
        {
            return sets.SelectMany(s => s).ToArray();
        }
    }
}
