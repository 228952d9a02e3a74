/*
 * Validates guild text before it is sent: name, abbreviation and description on creation,
 * description and message of the day on update, and a rank's title and permissions. Each check
 * goes through ChatSanity.VerifyStringAscii with the length limits declared here. Checks stop at
 * the first failure and return false with a LocalizedMessage quoting the limit; on success
 * errorMessage is null.
 */
using BELRIRA.Core.Network;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Legacy.Systems.Sanity
{
    /// <summary>Collector of logicxs related to checking strings for guilds and ranks and abbreviations</summary>
    static class GuildSanity
    {
        /// <summary>
        /// Limits are in characters: name 3 to 60, abbreviation 2 to 8, description up to 400,
        /// message of the day up to 300, rank title 2 to 12.
        /// </summary>
        internal const int MinNameLength = 0x3;
        internal const int MaxNameLength = 0x3C;
        internal const int MinAbbrevLength = 0x2;
        internal const int MaxAbbrevLength = 0x8;
        internal const int MaxDescriptionLength = 0x190;
        internal const int MaxMOTDLength = 0x12C;
        internal const int MinTitleLength = 0x2;
        internal const int MaxTitleLength = 0xC;

        internal static bool VerifyGuild(string name, string initials, string description, out LocalizedMessage errorMessage)
        {//ChatSanity includes valid size range checks
            //Default
            errorMessage = null;
            // Names may contain spaces, punctuation and emoticons, as long as each character
            // passes the ASCII range check.
            if (!ChatSanity.VerifyStringAscii(name, MinNameLength, MaxNameLength, true))
            {
                errorMessage = new LocalizedMessage(LocIdx.GuildNameLength, MaxNameLength.ToString());
                return false;
            }
            //Notice no spaces allowed?  That is because the abbreviation can be plugged right into a web address and it will go to the guild site,
            //provided they put up the website to make it possible
            if (!ChatSanity.VerifyStringAscii(initials, MinAbbrevLength, MaxAbbrevLength, false, false, false))
            {
                // The abbreviation allows only letters and digits, with no spaces or emoticons.
                // The message quotes only the maximum of 8, though a single character also fails.
                errorMessage = new LocalizedMessage(LocIdx.GuildAbbrLength, MaxAbbrevLength.ToString());
                return false;
            }
            // A minimum of 0 allows an empty description, but a null one still fails.
            if (!ChatSanity.VerifyStringAscii(description, 0x0, MaxDescriptionLength, true))
            {
                errorMessage = new LocalizedMessage(LocIdx.GuildDescLength, MaxDescriptionLength.ToString());
                return false;
            }
            //
            return true;
        }

        internal static bool VerifyUpdateInfo(string description, string motd, out LocalizedMessage errorMessage)
        {
            //Default
            errorMessage = null;
            //
            if (!ChatSanity.VerifyStringAscii(description, 0x0, MaxDescriptionLength, true))
            {
                errorMessage = new LocalizedMessage(LocIdx.GuildDescLength, MaxDescriptionLength.ToString());
                return false;
            }
            // The description is checked first, so when both are bad only its message is reported.
            if (!ChatSanity.VerifyStringAscii(motd, 0x0, MaxMOTDLength, true))
            {
                errorMessage = new LocalizedMessage(LocIdx.GuildMesgLength, MaxMOTDLength.ToString());
                return false;
            }
            return true;
        }

        internal static bool VerifyRankUpdate(bool rankIsLeader, string title, EGuildPermission permissions, out LocalizedMessage errorMessage)
        {
            errorMessage = null;
            // A leader rank must hold exactly All. This is checked before the title, so its
            // message wins when both are wrong.
            if ((rankIsLeader) && (permissions != EGuildPermission.All))
            {
                errorMessage = new LocalizedMessage(LocIdx.GuildLeadPrmsns);
                return false;
            }
            if(!ChatSanity.VerifyStringAscii(title, MinTitleLength, MaxTitleLength, false, false, false))
            {//ChatSanity includes valid size range checks
                // Titles allow only letters and digits with no spaces, and this message carries
                // both bounds, 2 and 12.
                errorMessage = new LocalizedMessage(LocIdx.GuildTitlLength, MinTitleLength.ToString(), MaxTitleLength.ToString());
                return false;
            }
            //
            return true;
        }
    }
}
