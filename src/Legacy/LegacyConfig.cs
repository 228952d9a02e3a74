/*
 * Holds process-wide settings as static fields that any code can change at runtime: gameplay and
 * debug switches, stat caps, text-length limits, guild rules and two feature bitmasks. Only the
 * global-chat check contains any logic.
 */
using BELRIRA.Core;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy
{
	static class LegacyConfig
	{
		static internal bool EncountersEnabled = true;
		static internal bool DEBUG_MONSETERS_ALWAYS_HEAL = false;
		static internal bool DEBUG_ALWAYS_POISON = false;

		static internal int MaxLevel = 200;
		static internal int MaxHealth = 32000;
		static internal int MaxMana = 32000;
		static internal int MaxDexterity = 3200;
		static internal bool UseCompression = false;

		static internal int MaxCharCountPetName = 12;
        static internal int MaxCharCountChat = 400;
        static internal int MaxCharCountEmail = 60;
        static internal int MaxCharCountAccountName = 24;
        static internal int MaxCharCountPassword = 16;
        static internal int MaxCharCountBoardTitle = 80;
        static internal int MaxCharCountBoardText = 2048;
		static internal bool GuildChatEnabled = true;
		static internal bool GuildsMustBeApproved = false;

		static internal bool AskForEmails = true;

        /// <summary>
        /// Both masks combine the LegacyFeatures bits Yserbius (0x01), Twinion (0x02), bulletin
        /// board view (0x10) and guilds (0x20), giving 51. Cawdor, testing and global chat posting
        /// are left out.
        /// </summary>
        static internal int FeaturesDefault = 1 | 2 | 16 | 32;
        static internal int FeaturesOverrideEnable = 1 | 2 | 16 | 32;

        static internal int FeatureLimitMinLevelToCreateGuild = 15;
        static internal int FeatureLimitMinLevelToChatInGlobalChannel = 6;

        /// <summary>
        /// Returns true only for a YsPlayer whose Level is at least
        /// FeatureLimitMinLevelToChatInGlobalChannel. With the limit at 6, a level-5 player gets
        /// false, and any other player type or a null player also gets false.
        /// </summary>
        static internal bool CheckIfPlayerCanChatInGlobalChannel(GenericPlayer p)
        {
            YsPlayer ysPlayer = p as YsPlayer;
            if (ysPlayer != null && ysPlayer.Level >= FeatureLimitMinLevelToChatInGlobalChannel) return true;
            return false;
        }
	}
}
