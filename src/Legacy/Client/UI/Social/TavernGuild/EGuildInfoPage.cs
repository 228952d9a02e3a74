/*
 * Defines the guild window's tab pages and its roster sort orders.
 */
namespace BELRIRA.Legacy.Client.UI.Social.TavernGuild
{
    internal enum EGuildInfoPage
    {
        None,
        Information,
        Roster,
        Management,
        Requests
    }

    internal enum UiTableGuildSortType
    {
        ByRankThenAlpha,
        ByOnlineThenAlpha,
        ByAlpha,

        /// <summary>
        /// Default is 0, the same as ByRankThenAlpha, and Max equals ByAlpha (2), the highest sort
        /// value.
        /// </summary>
        Default = 0,
        Max = ByAlpha
    }
}
