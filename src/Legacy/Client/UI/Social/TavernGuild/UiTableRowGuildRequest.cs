/*
 * A single-cell table row naming one guild join request; the requester's serial is kept as an int.
 */
using BELRIRA.Legacy.Systems.Guilds;

namespace BELRIRA.Legacy.Client.UI.Social.TavernGuild
{
    internal class UiTableRowGuildRequest : Core.UI.Controls.TableRow
    {
        internal readonly int Serial;

        internal UiTableRowGuildRequest(GuildRequest request) : base
        (
            new string[]
            {
                request.Name
            }
        )
        {
            Serial = (int)request.Serial;
        }
    }
}
