/*
 * The tabs over the chat history: the dungeon's (everything, talk, combat) and the tavern
 * chatroom's (everything, guild, whispers). A message type the user switches to selects the tab
 * with the fewest types that shows it (UiListText.SwitchToBestTabForThisMsgType).
 */
using System.Linq;
using BELRIRA.Legacy.Assets.Constants;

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
            new ChatTabDef("All", EMessageType.Speech, false, Join(_Talk, _Combat, _Other)),
            new ChatTabDef("Chat", EMessageType.Party, true, _Talk),
            new ChatTabDef("Combat", EMessageType.Party, true, Join(_Combat, _Other)),
        };

        internal static readonly ChatTabDef[] TavernSet =
        {
            new ChatTabDef("All", EMessageType.Speech, false, Join(_Talk, _Other)),
            new ChatTabDef("Guild", EMessageType.Guild, true,
                EMessageType.Guild, EMessageType.Guild_Achievement_Yellow, EMessageType.System, EMessageType.System_NotPersistedBetweenModes),
            new ChatTabDef("Whisper", EMessageType.Whisper, true,
                EMessageType.Whisper, EMessageType.System, EMessageType.System_NotPersistedBetweenModes),
        };

        private static EMessageType[] Join(params EMessageType[][] sets)
        {
            return sets.SelectMany(s => s).ToArray();
        }
    }
}
