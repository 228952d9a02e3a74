/*
 * A table row for one guild in a listing, showing the name, a small-font description, a centered
 * member count and a centered Yes or No for join requests. ID and AllowsRequests are kept on the
 * row for later handlers.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Legacy.Systems.Guilds;

namespace BELRIRA.Legacy.Client.UI.Social.TavernGuild
{
    internal class UiTableRowGuildCensus : Core.UI.Controls.TableRow
    {
        internal readonly int ID;
        internal readonly bool AllowsRequests;

        internal UiTableRowGuildCensus(GuildCensus guild) : base
        (
            new string[]
            {
                guild.Name,
                "<span style='font: small;'>" + guild.Description,
                string.Format("<center>{0}", guild.CountMembers),
                "<center>" + (guild.AllowRequests ? "Yes" : "No"),
            }
        )
        {
            ID = guild.ID;
            AllowsRequests = guild.AllowRequests;
        }
    }
}
