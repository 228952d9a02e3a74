/*
 * Builds the tavern's guild screens on one view: a landing page for players without a guild, a
 * guild creation form, a notice for a guild that is not yet active, a tabbed guild page (info,
 * roster, requests, management) and the guild census. Each show method lays out a fresh screen
 * through StartNewScreen and reads the shared guild cache from ClientState. When that cache or the
 * player's guild is missing, the view hands control back through _TavernGuilds.Exit. User actions
 * go out as SubmodeGuilds messages, and roster updates arrive through EventSink and patch the
 * roster table in place. Switching tabs or leaving the guild page first saves the current page's
 * edits, because _Page still names the page whose controls are live.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using BELRIRA.Assets;
using BELRIRA.Core.Auxiliary;
using BELRIRA.Core.Data;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Tavern;
using BELRIRA.Legacy.Client.UI.Social.TavernGuild;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Systems.Guilds;
using BELRIRA.Legacy.Systems.Sanity;

namespace BELRIRA.Legacy.Client.UI.Views
{
    /// <summary>
    /// Every exit path and server message goes through the guilds submode passed in. The view
    /// itself holds only layout controls plus the page, sort, rank and census selections it needs
    /// between clicks.
    /// </summary>
    internal class UiViewTavernGuilds : UiAScreen
    {
        private readonly SubmodeGuilds _TavernGuilds;

        #region Controls

        TextEntry _NewGuild_Name;
        TextEntry _NewGuild_Initials;
        /// <summary>
        /// _Description is shared by the create-guild form and the Information page.
        /// SaveCurrentPage treats a non-null _Description and _MOTD as live Information-page edits,
        /// so each screen that owns them clears them when it leaves.
        /// </summary>
        TextEntry _Description;
        TextEntry _MOTD;

        /// <summary>
        /// Records which guild-info tab is built. It gates roster event handling and tells
        /// SaveCurrentPage what to persist. Only GuildInfoScreen_StartPage sets it, so it keeps its
        /// last tab value while other screens are shown.
        /// </summary>
        EGuildInfoPage _Page;
        /// <summary>
        /// Current roster ordering. ApplySort sets it, and the sort button cycles it.
        /// </summary>
        UiTableGuildSortType _SortType;
        UiLegacyTable<UiTableRowGuildMember> _GuildInfo_Roster;
        Button _GuildInfo_BtnPromote;
        Button _GuildInfo_BtnDemote;
        Button _GuildInfo_BtnKick;
        Button _GuildInfo_BtnLeave;
        Button _GuildInfo_BtnSort;

        TextEntry _GuildManagement_TxtRankTitle;
        UiCheckbox _GuildManagement_ChkAllowRequests;
        UiCheckbox _GuildManagement_ChkPermissionInvite;
        UiCheckbox _GuildManagement_ChkPermissionKick;
        UiCheckbox _GuildManagement_ChkPermissionPromote;
        UiCheckbox _GuildManagement_ChkPermissionRanks;
        UiCheckbox _GuildManagement_ChkPermissionInfo;
        UiCheckbox _GuildManagement_ChkPermissionApprove;

        UiLegacyTable<UiTableRowGuildRequest> _GuildRequests_Table;
        AControl _GuildRequests_BtnApproveRequest;
        AControl _GuildRequests_BtnDenyRequest;

        AControl _GuildCensusScreen_BtnRequest;

        /// <summary>
        /// ID of the census row last selected, or 0 when the selected row is null. The Request to
        /// Join button sends this ID.
        /// </summary>
        int _SelectedGuildID;

        #endregion

        internal override bool IsHiRes => true;

        internal UiViewTavernGuilds(SubmodeGuilds guildsMode) : base(Colors.UiNeutralLightBlue, null)
        {
            _TavernGuilds = guildsMode;
        }

        internal override void Initialize()
        {
            base.Initialize();

            // The handler is added after base initialization. Dispose removes the same handler
            // before base teardown, so the view stops receiving roster updates before it is torn
            // down.
            EventSink.GuildRosterMemberUpdate += EventSink_MemberUpdate;
        }

        internal override void Dispose()
        {
            EventSink.GuildRosterMemberUpdate -= EventSink_MemberUpdate;

            base.Dispose();
        }

        private void EventSink_MemberUpdate(Serial serial)
        {
            // The roster table exists only after GuildInfoScreen_ShowRoster has run, so updates
            // are applied only while Roster is the current tab. On other tabs they are dropped,
            // and the next roster build reads the cache afresh.
            if (_Page == EGuildInfoPage.Roster)
            {
                GuildInfoScreen_RosterUpdate(serial);
            }
        }

        #region Base screen

        internal void NoGuild_Show()
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            // A null cache means no guild state is known, so the submode is left instead of
            // drawing the page.
            if (guild is null)
            {
                _TavernGuilds.Exit();

                return;
            }

            var hasOpenGuildRequest = guild.HasOpenRequestToJoinGuild;
            var bounds = StartNewScreen("GUILDS", "<Tavern", NoGuild_BtnLeave_OnClick);
            // Each explanatory label sits to the right of its 80-wide button: 80 plus a 6 gap
            // gives the 86 offset, and tw is what remains of the width.
            var tx = bounds.X + 86;
            var tw = bounds.Width - 86;

            // With an open join request the only action offered is to cancel it. Otherwise the
            // create option is offered, and its label text is built with the configured minimum
            // level passed in as an argument.
            if (hasOpenGuildRequest)
            {
                this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(31)), bounds.X, bounds.Y, bounds.Width);
                this.CreateButton_Standard(bounds.X, bounds.Y + 24, 80, 15, Html.Build(Html.SpanDefault000, "Cancel Request"), Colors.GreyMedium);
                // ChildLast is the control created just before, so each subscription must directly
                // follow the button it belongs to.
                ChildLast.SubscribeToMouseClickLMB((c) => NoGuild_BtnCancelRequest_OnClick(c));
                this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(32)), tx, bounds.Y + 27, tw);
            }
            else
            {
                this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(30)), bounds.X, bounds.Y, bounds.Width);
                this.CreateButton_Standard(bounds.X, bounds.Y + 24, 80, 15, Html.Build(Html.SpanDefault000, "Create a Guild"), Colors.GreyMedium);
                ChildLast.SubscribeToMouseClickLMB((c) => NoGuild_BtnCreate_OnClick(c));
                this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(40, LegacyConfig.FeatureLimitMinLevelToCreateGuild)), tx, bounds.Y + 25, tw);
            }

            this.CreateButton_Standard(bounds.X, bounds.Y + 60, 80, 15, Html.Build(Html.SpanDefault000, "View Guilds"), Colors.GreyMedium);
            ChildLast.SubscribeToMouseClickLMB((c) => NoGuilds_BtnViewGuildCensus_OnClick(c));
            this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(33)), tx, bounds.Y + 63, tw);
        }

        private void NoGuild_BtnLeave_OnClick(AControl c) => _TavernGuilds.Exit();

        private void NoGuild_BtnCancelRequest_OnClick(AControl c)
        {
            // The cancel is sent without waiting for a reply, and the message box's single button
            // exits to the tavern.
            _TavernGuilds.SendMsg_CancelRequest();

            Msgbox.Show($"You have canceled your request to join a Guild. You will now return to the Tavern.", new MsgboxBtnDef(AutoLocalizeNumbers.Localize(69), (msgbox) => _TavernGuilds.Exit()));
        }

        private void NoGuild_BtnCreate_OnClick(AControl c) => CreateGuildScreen_Show();

        /// <summary>
        /// Only asks the submode for the census; no screen is built here.
        /// </summary>
        private void NoGuilds_BtnViewGuildCensus_OnClick(AControl c) => _TavernGuilds.RequestCensus();

        #endregion

        #region Create Guild screen

        private void CreateGuildScreen_Show()
        {
            // Back returns to the landing page and Create submits the form.
            var bounds = StartNewScreen("CREATE NEW GUILD", "<Guilds", CreateGuildScreen_BtnBack_OnClick, "Create", CreateGuildScreen_BtnCreate_OnClick);

            // The form is inset 64 on each side (width shrinks by 128) and moved down 2. Entries
            // start 74 to the right of the labels.
            bounds.X += 64;
            bounds.Y += 2;
            bounds.Width -= 128;
            var tx = bounds.X + 74;
            var tw = bounds.Width - 80;

            this.CreateLabelShaded("Name:", bounds.X, bounds.Y + 2, 120, Colors.UiNeutralLightBlue);
            // Each entry is placed 2 above the label just created (ChildLast.Y - 2), so the label
            // lines up with the entry's text.
            _NewGuild_Name = this.CreateTextEntry(tx, ChildLast.Y - 2, tw, 15, string.Empty, 60);

            // Each next label goes 4 below the bottom of the control created just before it. Here
            // that control is the previous entry or its hint label.
            this.CreateLabelShaded("Initials:", bounds.X, ChildLast.Bottom + 4, 120, Colors.UiNeutralLightBlue);
            _NewGuild_Initials = this.CreateTextEntry(tx, ChildLast.Y - 2, tw, 15, string.Empty, 8);
            this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(34)), tx, ChildLast.Bottom + 2, tw);

            this.CreateLabelShaded("Description:", bounds.X, ChildLast.Bottom + 4, 120, Colors.UiNeutralLightBlue);
            _Description = this.CreateTextEntry(tx, ChildLast.Y - 2, tw, 64, string.Empty, 400, false, false, true);
            this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(35)), tx, ChildLast.Bottom + 2, tw);
        }

        private void CreateGuildScreen_BtnBack_OnClick(AControl c)
        {
            // Dropping the references leaves no create-form controls in the fields that the
            // Information page and SaveCurrentPage read.
            _NewGuild_Name = null;
            _NewGuild_Initials = null;
            _Description = null;

            NoGuild_Show();
        }

        private void CreateGuildScreen_BtnCreate_OnClick(AControl c)
        {
            // GuildSanity checks the three texts locally. On failure it yields an error key, which
            // is localized for the message box, and nothing is sent. On success the same raw texts
            // go to the submode.
            if (!GuildSanity.VerifyGuild(_NewGuild_Name.Text, _NewGuild_Initials.Text, _Description.Text, out var error))
            {
                Msgbox.Show(Localized.Get(error));

                return;
            }

            _TavernGuilds.SendMsg_CreateGuild(_NewGuild_Name.Text, _NewGuild_Initials.Text, _Description.Text);
        }

        #endregion

        #region Guild Pending screen

        internal void GuildPendingScreen_Show()
        {
            // The census Back handler routes here when the player has a guild whose state is not
            // Active. From here the player can only return to the tavern or view the census.
            var bounds = StartNewScreen("GUILDS", "<Tavern", NoGuild_BtnLeave_OnClick);

            this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(39)), bounds.X, bounds.Y, bounds.Width);

            // This screen positions its controls at fixed x values 4 and 88 and uses the view's
            // Width, not bounds.
            this.CreateButton_Standard(4, bounds.Y + 60, 80, 15, Html.Build(Html.SpanDefault000, "View Guilds"), Colors.GreyMedium);
            ChildLast.SubscribeToMouseClickLMB((c) => NoGuilds_BtnViewGuildCensus_OnClick(c));
            this.CreateLabel(Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(33)), 88, bounds.Y + 63, Width - 92);
        }

        #endregion

        #region Guild Info

        /// <summary>
        /// Reads the player's rank flags from the cache on every call, so rank changes are seen at
        /// the next check. No cache, no guild or no current rank all count as lacking the
        /// permission.
        /// </summary>
        private bool HasPermission(EGuildPermission p)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null || !guild.HasGuild)
            {
                return false;
            }

            var rank = guild.MyRank;

            return rank != null && rank.Permissions.HasFlag(p);
        }

        internal void GuildInfoScreen_ShowInfo()
        {
            if (!GuildInfoScreen_StartPage(EGuildInfoPage.Information, out var guild, out var bounds))
            {
                return;
            }

            // Content is inset 48 on each side. Members with SetInfo get editable entries held in
            // _Description and _MOTD for SaveCurrentPage; others get plain labels and no entries.
            bounds.X += 48;
            bounds.Width -= 96;

            if (HasPermission(EGuildPermission.SetInfo))
            {
                this.CreateLabelShaded("Description:", bounds.X, bounds.Y + 2, 120, Colors.UiNeutralLightBlue);
                _Description = this.CreateTextEntry(bounds.X + 74, bounds.Y, bounds.Width - 74, 64, guild.Description, 400, false, false, true);
                // Newlines are refused even though the entry is multi-line, so the texts sent stay
                // on one line.
                _Description.AllowNewLineCharsIfMultiLine = false;
                // The 64-tall entry plus 6 of spacing gives the 70 step down to the MOTD row.
                bounds.Y += 70;

                this.CreateLabelShaded("MOTD:", bounds.X, bounds.Y + 2, 120, Colors.UiNeutralLightBlue);
                _MOTD = this.CreateTextEntry(bounds.X + 74, bounds.Y, bounds.Width - 74, 64, guild.MOTD, 300, false, false, true);
                _MOTD.AllowNewLineCharsIfMultiLine = false;
            }
            else
            {
                this.CreateLabelShaded("Description:", bounds.X, bounds.Y + 2, 120, Colors.UiNeutralLightBlue);
                this.CreateLabel(Html.Build(Html.SpanDefault000, guild.Description), bounds.X + 74, bounds.Y + 3, bounds.Width - 74, 64);
                bounds.Y += 70;

                this.CreateLabelShaded("MOTD:", bounds.X, bounds.Y + 2, 120, Colors.UiNeutralLightBlue);
                this.CreateLabel(Html.Build(Html.SpanDefault000, guild.MOTD), bounds.X + 74, bounds.Y + 3, bounds.Width - 74, 64);
            }
        }

        internal void GuildInfoScreen_ShowRoster()
        {
            if (!GuildInfoScreen_StartPage(EGuildInfoPage.Roster, out var guild, out var bounds))
            {
                return;
            }

            // The table is 16 shorter than the content area, and the action buttons go at its
            // bottom plus 2.
            _GuildInfo_Roster = this.ChildAdd(bounds.X, bounds.Y, new UiLegacyTable<UiTableRowGuildMember>(bounds.Width, bounds.Height - 16, 4));
            _GuildInfo_Roster.SetColumnWidths(20, 28, 17, 8);
            _GuildInfo_Roster.SetHeader(new TableRow("Name", "Info", "Rank", "Online"));

            foreach (var member in guild.Members)
            {
                // Each row carries its member's rank title; an unknown rank ID gives an empty
                // title instead of failing.
                var rank = guild.GetRank(member.Rank)?.Title ?? string.Empty;
                _GuildInfo_Roster.AddRow(new UiTableRowGuildMember(member, rank));
            }

            var tx = ChildLast.X;
            var tr = ChildLast.Right;
            var ty = ChildLast.Bottom + 2;
            // Buttons run left to right, each 54 wide, and tx advances by 56 after each one, so an
            // absent button leaves no gap. With Promote and Kick rights: Promote at x, Demote at
            // x+56, Kick at x+112, Leave at x+168. With neither right, Leave sits at x.
            var tw = 54;

            if (guild.MyRank.Permissions.HasFlag(EGuildPermission.Promote))
            {
                _GuildInfo_BtnPromote = this.CreateButton_Standard(tx, ty, tw, 15, Html.Build(Html.SpanDefault000, "Promote"), Colors.UiNeutralLightBlue);
                _GuildInfo_BtnPromote.SubscribeToMouseClickLMB(GuildInfo_BtnPromote_OnClick);
                tx += tw + 2;

                _GuildInfo_BtnDemote = this.CreateButton_Standard(tx, ty, tw, 15, Html.Build(Html.SpanDefault000, "Demote"), Colors.UiNeutralLightBlue);
                _GuildInfo_BtnDemote.SubscribeToMouseClickLMB(GuildInfo_BtnDemote_OnClick);
                tx += tw + 2;
            }

            if (guild.MyRank.Permissions.HasFlag(EGuildPermission.Kick))
            {
                _GuildInfo_BtnKick = this.CreateButton_Standard(tx, ty, tw, 15, Html.Build(Html.SpanDefault000, "Kick"), Colors.UiNeutralLightBlue);
                _GuildInfo_BtnKick.SubscribeToMouseClickLMB(GuildInfo_BtnKick_OnClick);
                tx += tw + 2;
            }

            _GuildInfo_BtnLeave = this.CreateButton_Standard(tx, ty, tw, 15, Html.Build(Html.SpanDefault000, "Leave"), Colors.UiNeutralLightBlue);
            _GuildInfo_BtnLeave.SubscribeToMouseClickLMB(GuildInfo_BtnLeave_OnClick);
            tx += tw + 2;

            // The sort button is right-aligned to the table's edge and starts without a caption.
            // ApplySort must run after it exists because it writes that caption. ApplySort also
            // puts the rows just added into the default rank-then-name order.
            _GuildInfo_BtnSort = this.CreateButton_Standard(tr - 100, ty, 100, 15, string.Empty, Colors.UiNeutralLightBlue);
            _GuildInfo_BtnSort.SubscribeToMouseClickLMB(GuildInfo_BtnSort_OnClick);
            ApplySort(UiTableGuildSortType.ByRankThenAlpha);
        }

        private void GuildInfoScreen_RosterUpdate(Serial serial)
        {
            // Patches one row instead of rebuilding the table. A serial no longer in the cache has
            // its row removed, a new member is appended, and an existing member's row is replaced
            // with fresh data and rank title.
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null)
            {
                return;
            }

            var member = guild.GetMember(serial, false);
            var row = _GuildInfo_Roster.Rows.Where(d => d.Serial == serial).FirstOrDefault();

            if (member is null)
            {
                if (row != null)
                {
                    var rowIndex = _GuildInfo_Roster.Rows.IndexOf(row);

                    _GuildInfo_Roster.RemoveRow(rowIndex);
                }

                return;
            }

            var rank = guild.GetRank(member.Rank)?.Title ?? string.Empty;

            if (row == null)
            {
                // Appended rows go to the end; the current sort order is not reapplied.
                _GuildInfo_Roster.AddRow(new UiTableRowGuildMember(member, rank));
            }
            else
            {
                _GuildInfo_Roster.ReplaceRow(row, new UiTableRowGuildMember(member, rank));
            }
        }

        private void GuildInfo_BtnPromote_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null)
            {
                return;
            }

            // Buttons are created only for holders of the right, but the cache is checked again at
            // click time because the rank may have changed since the roster was built.
            if (!HasPermission(EGuildPermission.Promote))
            {
                return;
            }

            var member = _GuildInfo_Roster.SelectedRow;

            if (member == null)
            {
                return;
            }

            // A larger rank ID is treated as a higher rank, matching the rank sort's descending ID
            // order. Members at or above the caller's own rank are refused with a message. For
            // example, with my rank ID 3, a member at 3 or 4 is refused and a member at 2 goes
            // through.
            if (member.RankID >= guild.MyRank.ID)
            {
                Msgbox.Show(AutoLocalizeNumbers.Localize(10031));

                return;
            }

            // Only the selected member's serial is sent; the row itself is not changed here.
            _TavernGuilds.SendMsg_Promote(member.Serial);
        }

        private void GuildInfo_BtnDemote_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null)
            {
                return;
            }

            // Demote is gated by the same Promote flag, as the management checkbox text covers
            // both promote and demote.
            if (!HasPermission(EGuildPermission.Promote))
            {
                return;
            }

            var member = _GuildInfo_Roster.SelectedRow;

            if (member == null)
            {
                return;
            }

            if (member.RankID >= guild.MyRank.ID)
            {
                Msgbox.Show(AutoLocalizeNumbers.Localize(10031));

                return;
            }

            // A member already at the lowest rank ID is refused locally, since there is no lower
            // rank to move to.
            if (member.RankID == guild.MinRankID)
            {
                Msgbox.Show(AutoLocalizeNumbers.Localize(10029));

                return;
            }

            _TavernGuilds.SendMsg_Demote(member.Serial);
        }

        private void GuildInfo_BtnKick_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null)
            {
                return;
            }

            if (!HasPermission(EGuildPermission.Kick))
            {
                return;
            }

            var member = _GuildInfo_Roster.SelectedRow;

            if (member == null)
            {
                return;
            }

            // Uses the same rank rule as promote: only members below the caller's rank ID can be
            // kicked.
            if (member.RankID >= guild.MyRank.ID)
            {
                Msgbox.Show(AutoLocalizeNumbers.Localize(10031));

                return;
            }

            _TavernGuilds.SendMsg_Kick(member.Serial);
        }

        private void GuildInfo_BtnLeave_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null)
            {
                return;
            }

            // Leaving needs a guild. The confirmation box has two buttons, and only the first runs
            // the confirm handler.
            if (!guild.HasGuild)
            {
                return;
            }

            Msgbox.Show(AutoLocalizeNumbers.Localize(10042), new MsgboxBtnDef(AutoLocalizeNumbers.Localize(51), GuildInfo_BtnLeave_OnClick_Confirm), new MsgboxBtnDef(AutoLocalizeNumbers.Localize(52)));
        }

        private void GuildInfo_BtnLeave_OnClick_Confirm(AMsgbox msgbox)
        {
            // The leave is sent and the submode exits at once, without waiting for a reply; no
            // page save happens on this path.
            _TavernGuilds.SendMsg_Leave();
            _TavernGuilds.Exit();
        }

        private void GuildInfo_BtnSort_OnClick(AControl c)
        {
            // Steps to the next enum value, except that ByAlpha wraps back to ByRankThenAlpha.
            if (_SortType == UiTableGuildSortType.ByAlpha)
            {
                ApplySort(UiTableGuildSortType.ByRankThenAlpha);

                return;
            }

            ApplySort(_SortType + 1);
        }

        private void ApplySort(UiTableGuildSortType sortType)
        {
            _SortType = sortType;
            var caption = "Sort";

            // Each case replaces Rows with a newly sorted list, and ties by rank or online state
            // fall back to name order; online rows come before offline ones. A sort type not
            // listed here keeps the row order and leaves the plain "Sort" caption.
            switch (_SortType)
            {
                case UiTableGuildSortType.ByRankThenAlpha:
                    _GuildInfo_Roster.Rows = _GuildInfo_Roster.Rows.OrderByDescending(d => d.RankID).ThenBy(d => d.Name).ToList();
                    caption = "Sorted by Rank";
                    break;
                case UiTableGuildSortType.ByAlpha:
                    _GuildInfo_Roster.Rows = _GuildInfo_Roster.Rows.OrderBy(d => d.Name).ToList();
                    caption = "Sorted Alphabetically";
                    break;
                case UiTableGuildSortType.ByOnlineThenAlpha:
                    _GuildInfo_Roster.Rows = _GuildInfo_Roster.Rows.OrderByDescending(d => d.IsOnline).ThenBy(d => d.Name).ToList();
                    caption = "Sorted by Online";
                    break;
            }

            _GuildInfo_BtnSort.Caption = Html.Build(Html.SpanDefault000, caption);
        }

        private void GuildInfoScreen_ShowManagement()
        {
            if (!GuildInfoScreen_StartPage(EGuildInfoPage.Management, out var guild, out var bounds))
            {
                return;
            }

            // Controls are created empty or unchecked. GuildInfoScreen_Manage_ShowRank, called
            // last, fills them for the lowest rank ID, so it must follow their creation.
            _GuildManagement_ChkAllowRequests = this.CreateCheckbox("Allow players to request membership:", bounds.X, bounds.Y + 2, bounds.Width, 10, false, false);
            this.ChildAdd(bounds.X, ChildLast.Bottom + 4, new LineHoriz(Colors.EdgeBlack, bounds.Width));

            this.CreateLabelShaded("Rank:", bounds.X, ChildLast.Bottom + 5, 200, HueFill);
            _GuildManagement_TxtRankTitle = this.CreateTextEntry(ChildLast.Right + 2, ChildLast.Y - 2, 140, 15, string.Empty, 12);

            this.CreateButton_Standard(bounds.Right - 42, ChildLast.Y, 20, 12, Html.Build(Html.SpanDefault000, "<"), Colors.GreyMedium);
            ChildLast.SubscribeToMouseClickLMB(GuildInfoScreen_Manage_BtnPrevRank_OnClick);
            this.CreateButton_Standard(ChildLast.Right + 2, ChildLast.Y, 20, 12, Html.Build(Html.SpanDefault000, ">"), Colors.GreyMedium);
            ChildLast.SubscribeToMouseClickLMB(GuildInfoScreen_Manage_BtnNextRank_OnClick);

            // The Permissions label sits at a fixed 37 below the page top. The first checkbox
            // takes that label's Y so it shares the label's row, and the rest stack 3 below one
            // another at a fixed x of 82.
            this.CreateLabelShaded("Permissions:", bounds.X, bounds.Y + 37, 200, HueFill);

            _GuildManagement_ChkPermissionInvite = this.CreateCheckbox("Can invite new members.", 82, ChildLast.Y, 200, 10, false, true);
            _GuildManagement_ChkPermissionKick = this.CreateCheckbox("Can kick a member.", 82, ChildLast.Bottom + 3, 200, 10, false, true);
            _GuildManagement_ChkPermissionPromote = this.CreateCheckbox("Can promote/demote members below their rank.", 82, ChildLast.Bottom + 3, 240, 10, false, true);
            _GuildManagement_ChkPermissionRanks = this.CreateCheckbox("Can manage guild rank titles and permissions.", 82, ChildLast.Bottom + 3, 240, 10, false, true);
            _GuildManagement_ChkPermissionInfo = this.CreateCheckbox("Can set MOTD and description.", 82, ChildLast.Bottom + 3, 200, 10, false, true);
            _GuildManagement_ChkPermissionApprove = this.CreateCheckbox("Can approve requests to Join.", 82, ChildLast.Bottom + 3, 200, 10, false, true);

            GuildInfoScreen_Manage_ShowRank();
        }

        private void GuildInfoScreen_Manage_BtnPrevRank_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null || !guild.HasGuild)
            {
                _TavernGuilds.Exit();

                return;
            }

            // The shown rank's edits are sent before switching, and then the neighbouring rank ID
            // from the cache is shown. The next rank is shown even when the update was rejected,
            // and its values are reloaded from the cache.
            GuildInfoScreen_Manage_SendUpdate();
            GuildInfoScreen_Manage_ShowRank(guild.PreviousRankID(_RankManaging));
        }

        private void GuildInfoScreen_Manage_BtnNextRank_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null || !guild.HasGuild)
            {
                _TavernGuilds.Exit();

                return;
            }

            GuildInfoScreen_Manage_SendUpdate();
            GuildInfoScreen_Manage_ShowRank(guild.NextRankID(_RankManaging));
        }

        /// <summary>
        /// The rank whose title and permissions the Manage page shows. Passing -1 to ShowRank
        /// selects the cache's lowest rank ID instead.
        /// </summary>
        int _RankManaging = -1;

        private void GuildInfoScreen_Manage_ShowRank(int rankID = -1)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild == null || !guild.HasGuild)
            {
                _TavernGuilds.Exit();

                return;
            }

            if (rankID == -1)
            {
                rankID = guild.MinRankID;
            }

            _RankManaging = rankID;
            // A rank ID that is not in the cache's rank list makes the submode exit.
            var rank = guild.Ranks.Where(d => d.ID == rankID).FirstOrDefault();

            if (rank == null)
            {
                _TavernGuilds.Exit();

                return;
            }

            _GuildManagement_TxtRankTitle.Text = rank.Title;
            // The allow-requests box is guild-wide and is refreshed for every rank shown. The six
            // permission boxes mirror the rank's flags one to one.
            _GuildManagement_ChkAllowRequests.Value = guild.AllowsGuildRequests;
            _GuildManagement_ChkPermissionInvite.Value = rank.Permissions.HasFlag(EGuildPermission.Invite);
            _GuildManagement_ChkPermissionKick.Value = rank.Permissions.HasFlag(EGuildPermission.Kick);
            _GuildManagement_ChkPermissionPromote.Value = rank.Permissions.HasFlag(EGuildPermission.Promote);
            _GuildManagement_ChkPermissionRanks.Value = rank.Permissions.HasFlag(EGuildPermission.Manage);
            _GuildManagement_ChkPermissionInfo.Value = rank.Permissions.HasFlag(EGuildPermission.SetInfo);
            _GuildManagement_ChkPermissionApprove.Value = rank.Permissions.HasFlag(EGuildPermission.ApproveRequests);
        }

        private void GuildInfoScreen_Manage_SendUpdate()
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild == null || !guild.HasGuild)
            {
                _TavernGuilds.Exit();

                return;
            }

            // The six boxes are combined into one permission value, in the same order they appear
            // on the page.
            var permissions = LegacyClientGuildCache.MakeGuildPermission(_GuildManagement_ChkPermissionInvite.Value, _GuildManagement_ChkPermissionKick.Value, _GuildManagement_ChkPermissionPromote.Value, _GuildManagement_ChkPermissionRanks.Value, _GuildManagement_ChkPermissionInfo.Value, _GuildManagement_ChkPermissionApprove.Value);
            var title = _GuildManagement_TxtRankTitle?.Text;

            // The guild-wide request setting is sent before validation, so it goes out even when
            // the rank update is rejected.
            guild.SendAllowRequests(_GuildManagement_ChkAllowRequests.Value);

            // Validation is told whether the rank being edited has the highest rank ID. On failure
            // an error key is localized and shown, and the rank update is skipped.
            if (!GuildSanity.VerifyRankUpdate(_RankManaging == guild.MaxRankID, title, permissions, out var error))
            {
                Msgbox.Show(Localized.Get(error));

                return;
            }

            guild.SendUpdateRanks(_RankManaging, title, permissions);
        }

        private void GuildInfoScreen_ShowRequests()
        {
            if (!GuildInfoScreen_StartPage(EGuildInfoPage.Requests, out var guild, out var bounds))
            {
                return;
            }

            // A single-column table of requester names, again leaving 16 at the bottom for the
            // button row.
            _GuildRequests_Table = this.ChildAdd(bounds.X, bounds.Y, new UiLegacyTable<UiTableRowGuildRequest>(bounds.Width, bounds.Height - 16, 1));
            _GuildRequests_Table.SetColumnWidths(100);
            _GuildRequests_Table.SetHeader(new TableRow("Name"));

            var tx = ChildLast.X;
            var ty = ChildLast.Bottom + 2;
            var tw = 54;
            _GuildRequests_BtnApproveRequest = this.CreateButton_Standard(tx, ty, tw, 15, Html.Build(Html.SpanDefault000, "Approve"), Colors.UiNeutralLightBlue);
            _GuildRequests_BtnApproveRequest.SubscribeToMouseClickLMB(GuildInfo_BtnApproveRequest_OnClick);
            // Deny sits one button slot (54 plus a 2 gap) to the right of Approve.
            _GuildRequests_BtnDenyRequest = this.CreateButton_Standard(tx + (tw + 2), ty, tw, 15, Html.Build(Html.SpanDefault000, "Deny"), Colors.UiNeutralLightBlue);
            _GuildRequests_BtnDenyRequest.SubscribeToMouseClickLMB(GuildInfo_BtnDenyRequest_OnClick);

            // Rows come from the cache's request list. The tab caption count was read earlier,
            // when the tabs were built.
            foreach (var request in guild.Requests)
            {
                _GuildRequests_Table.AddRow(new UiTableRowGuildRequest(request));
            }

            // Called with -1 right after loading, so that when no requests exist the Approve and
            // Deny buttons are hidden at once.
            GuildInfoScreen_RemoveRequestAndHideRequestButtonsIfNoMoreRequests(-1);
        }

        private void GuildInfo_BtnApproveRequest_OnClick(AControl c)
        {
            if (_GuildRequests_Table.SelectedRow == null)
            {
                return;
            }

            // The serial is captured before RemoveRow, which is given the selected index. The row
            // is dropped locally before the server is told, and then the cached entry is removed,
            // so the list and buttons update without waiting for a reply.
            var serial = _GuildRequests_Table.SelectedRow.Serial;

            _GuildRequests_Table.RemoveRow(_GuildRequests_Table.SelectedIndex);
            _TavernGuilds.SendMsg_ApproveRequest(serial);

            GuildInfoScreen_RemoveRequestAndHideRequestButtonsIfNoMoreRequests(serial);
        }

        private void GuildInfo_BtnDenyRequest_OnClick(AControl c)
        {
            if (_GuildRequests_Table.SelectedRow == null)
            {
                return;
            }

            var serial = _GuildRequests_Table.SelectedRow.Serial;

            _GuildRequests_Table.RemoveRow(_GuildRequests_Table.SelectedIndex);
            _TavernGuilds.SendMsg_DenyRequest(serial);

            GuildInfoScreen_RemoveRequestAndHideRequestButtonsIfNoMoreRequests(serial);
        }

        /// <summary>
        /// Removes every cached request with the given serial. Once none remain, or the cache is
        /// gone, it hides and disables both buttons. This method never shows them again; they
        /// return only when the page is rebuilt.
        /// </summary>
        private void GuildInfoScreen_RemoveRequestAndHideRequestButtonsIfNoMoreRequests(Serial serialToRemove)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            guild?.Requests.RemoveAll(d => d.Serial == serialToRemove);

            if (guild is null || guild.Requests.Count == 0)
            {
                if (_GuildRequests_BtnApproveRequest != null)
                {
                    _GuildRequests_BtnApproveRequest.IsVisible = _GuildRequests_BtnApproveRequest.IsEnabled = false;
                }

                if (_GuildRequests_BtnDenyRequest != null)
                {
                    _GuildRequests_BtnDenyRequest.IsVisible = _GuildRequests_BtnDenyRequest.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Common start of each guild-info tab. Without a guild it exits the submode and returns
        /// false with empty bounds. Otherwise it records the page, builds the screen frame and
        /// tabs, and returns bounds reduced to the area below the tabs.
        /// </summary>
        private bool GuildInfoScreen_StartPage(EGuildInfoPage page, out LegacyClientGuildCache guild, out Rectangle bounds)
        {
            guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null || !guild.HasGuild)
            {
                _TavernGuilds.Exit();

                bounds = Rectangle.Empty;

                return false;
            }

            _Page = page;
            bounds = StartNewScreen(string.Empty, "<Tavern", GuildInfoScreen_BtnExit_OnClick, "All Guilds", GuildInfoScreen_BtnOtherGuilds_OnClick);
            // Tabs have fixed slots 102 apart: Info at x, Roster at x+102, Requests at x+204,
            // Manage at x+306. A missing Requests tab leaves its slot empty rather than shifting
            // Manage left.
            var tabWidth = 100;

            // The current page's tab is drawn as a centred label and the others as clickable tab
            // buttons.
            GuildInfoScreen_CreatePageTab("Guild Info", _Page == EGuildInfoPage.Information, bounds.X, bounds.Y, tabWidth, GuildInfoScreen_BtnInfo_OnClick);
            GuildInfoScreen_CreatePageTab("Roster", _Page == EGuildInfoPage.Roster, bounds.X + (tabWidth + 2), bounds.Y, tabWidth, GuildInfoScreen_BtnRoster_OnClick);

            if (guild.MyRank.Permissions.HasFlag(EGuildPermission.ApproveRequests))
            {
                GuildInfoScreen_CreatePageTab($"Requests({guild.Requests.Count})", _Page == EGuildInfoPage.Requests, bounds.X + (tabWidth + 2) * 2, bounds.Y, tabWidth, GuildInfoScreen_BtnRequests_OnClick);
            }

            if (guild.MyRank.Permissions.HasFlag(EGuildPermission.Manage))
            {
                GuildInfoScreen_CreatePageTab($"Manage", _Page == EGuildInfoPage.Management, bounds.X + (tabWidth + 2) * 3, bounds.Y, tabWidth, GuildInfoScreen_BtnManage_OnClick);
            }

            // The divider sits one above the bottom of the last tab created.
            this.ChildAdd(bounds.X, ChildLast.Bottom - 1, new LineHoriz(Colors.EdgeBlack, bounds.Width));

            // addHt is the distance from the old top to 4 below the divider. It is removed from
            // both Y and Height, so page content starts under the tabs while its bottom edge stays
            // put.
            var addHt = ChildLast.Bottom - bounds.Y + 4;
            bounds.Y += addHt;
            bounds.Height -= addHt;

            return true;
        }

        private void GuildInfoScreen_BtnInfo_OnClick(AControl c)
        {
            // The save must come first: it reads _Page and the live controls, and the show call
            // resets _Page through StartPage.
            GuildInfoScreen_SaveCurrentPage();
            GuildInfoScreen_ShowInfo();
        }

        private void GuildInfoScreen_BtnRoster_OnClick(AControl c)
        {
            GuildInfoScreen_SaveCurrentPage();
            GuildInfoScreen_ShowRoster();
        }

        private void GuildInfoScreen_BtnManage_OnClick(AControl c)
        {
            GuildInfoScreen_SaveCurrentPage();
            GuildInfoScreen_ShowManagement();
        }

        private void GuildInfoScreen_BtnRequests_OnClick(AControl c)
        {
            GuildInfoScreen_SaveCurrentPage();
            GuildInfoScreen_ShowRequests();
        }

        private void GuildInfoScreen_CreatePageTab(string caption, bool isLabel, int x, int y, int w, AControl.ControlEventHandler onClick)
        {
            // isLabel is true for the tab of the page being built.
            if (isLabel)
            {
                this.CreateLabel(Html.Build(Html.Center, Html.SpanDefaultFffOutline, caption), x, y + 2, w, 10, false, false);
            }
            else
            {
                this.CreateButton_StandardTab(x, y, w, 15, Html.Build(Html.SpanDefault000, caption), Colors.UiNeutralLightBlue);
                ChildLast.SubscribeToMouseClickLMB(onClick);
            }
        }

        private void GuildInfoScreen_BtnExit_OnClick(AControl c)
        {
            // Pending edits are sent before leaving for the tavern.
            GuildInfoScreen_SaveCurrentPage();
            _TavernGuilds.Exit();
        }

        private void GuildInfoScreen_BtnOtherGuilds_OnClick(AControl c)
        {
            // Pending edits are sent before the census is requested.
            GuildInfoScreen_SaveCurrentPage();
            _TavernGuilds.RequestCensus();
        }

        /// <summary>
        /// Only the Information and Management pages have edits to send; Roster and Requests act at
        /// once on click. Information edits are sent only with SetInfo and when both entries exist,
        /// and the references are cleared either way so a later save cannot resend them. Without a
        /// guild, nothing is saved.
        /// </summary>
        private void GuildInfoScreen_SaveCurrentPage()
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            if (guild is null || !guild.HasGuild)
            {
                return;
            }

            switch (_Page)
            {
                case EGuildInfoPage.Information:

                    if (HasPermission(EGuildPermission.SetInfo) && _Description != null && _MOTD != null)
                    {
                        _TavernGuilds.SendMsg_UpdateInfo(_Description.Text, _MOTD.Text);
                    }

                    _Description = null;
                    _MOTD = null;

                    break;
                case EGuildInfoPage.Management:

                    GuildInfoScreen_Manage_SendUpdate();

                    break;

            }
        }

        #endregion

        #region Guild Census

        internal void GuildCensusScreen_ShowPending()
        {
            // Placeholder shown while a census request is outstanding; its Back button uses the
            // same routing as the full census screen.
            var bounds = StartNewScreen("Guild Census", "<Cancel", GuildCensusScreen_BtnBack_OnClick);

            this.CreateLabel(Html.Build(Html.SpanDefault000, "Requesting the Guild census from the server..."), 4, bounds.Y, 200, 16);
        }

        internal void GuildCensusScreen_Show()
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;
            var hasGuild = guild is not null && guild.HasGuild;
            // Census rows are shown only when census data exists and holds at least one guild.
            // Otherwise the table stays empty, with no count label and no Request button.
            var hasCensusData = guild is not null && guild.HasCensusData && guild.Census.Count > 0;
            // The toggle caption names the switch it performs: a census that includes inactive
            // guilds offers "Active Only", otherwise "Show Inactive".
            var bounds = StartNewScreen("Guild Census", AutoLocalizeNumbers.Localize(170), GuildCensusScreen_BtnBack_OnClick, guild is not null && guild.CensusHasInactive ? "Active Only" : "Show Inactive", GuildCensusScreen_BtnToggleInactive_OnClick);

            var table = this.ChildAdd(bounds.X, bounds.Y, new UiLegacyTable<UiTableRowGuildCensus>(bounds.Width, bounds.Height - 16, 4));
            table.SetColumnWidths(20, 50, 15, 15);
            table.SetHeader(new TableRow("Name", "Description", "Active", "Requests?"));
            table.EventSelectionChanged += GuildCensusScreen_OnChangeSelection;
            var theX = ChildLast.Right;
            bounds.Y = ChildLast.Bottom + 2;

            if (hasCensusData)
            {
                this.CreateLabel(Html.Build(Html.SpanDefault000, "Guild count: ", guild.Census.Count), bounds.X, bounds.Y + 2, 100, 16);
                _GuildCensusScreen_BtnRequest = this.CreateButton_Standard(theX - 100, bounds.Y, 100, 15, Html.Build(Html.SpanDefault000, "Request to Join"), Colors.UiNeutralLightBlue);
                ChildLast.SubscribeToMouseClickLMB(GuildCensusScreen_BtnRequest_OnClick);

                // Guilds are listed by member count, largest first.
                foreach (var censusRow in guild.Census.OrderByDescending(d => d.CountMembers))
                {
                    table.AddRow(new UiTableRowGuildCensus(censusRow));
                }
            }
        }

        private void GuildCensusScreen_BtnRequest_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;
            var hasGuild = guild is not null && guild.HasGuild;

            // The request is sent for the last selected guild ID. A player who has a guild stays
            // on the census; others get a box whose button exits to the tavern.
            _TavernGuilds.SendMsg_Request(_SelectedGuildID);

            if (hasGuild)
            {
                return;
            }

            Msgbox.Show($"You have requested to join a Guild. You will now return to the Tavern.", new MsgboxBtnDef(AutoLocalizeNumbers.Localize(69), (msgbox) => _TavernGuilds.Exit()));
        }

        private void GuildCensusScreen_BtnToggleInactive_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;

            // Shows the pending screen and asks for the census with the opposite inactive setting.
            // With inactive guilds currently included it passes false, otherwise true; with no
            // cache it passes true.
            GuildCensusScreen_ShowPending();
            _TavernGuilds.RequestCensus(!(guild is not null && guild.CensusHasInactive));
        }

        private void GuildCensusScreen_OnChangeSelection(UiLegacyTable<UiTableRowGuildCensus> table, int index)
        {
            // A null row gives ID 0.
            _SelectedGuildID = table.Rows[index]?.ID ?? 0;
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;
            var hasGuild = guild is not null && guild.HasGuild;
            var hasPendingGuildRequest = guild is not null && guild.HasOpenRequestToJoinGuild;

            // The Request to Join button is shown and enabled only for a player with no guild and
            // no open request, and only when the selected census guild accepts requests. A
            // selected ID absent from the census hides it.
            if (guild is not null && guild.HasCensusData && !hasGuild && !hasPendingGuildRequest)
            {
                var row = guild.Census.Where(d => d.ID == _SelectedGuildID).FirstOrDefault();

                _GuildCensusScreen_BtnRequest.IsVisible = _GuildCensusScreen_BtnRequest.IsEnabled = row?.AllowRequests ?? false;
            }
            else
            {
                _GuildCensusScreen_BtnRequest.IsVisible = _GuildCensusScreen_BtnRequest.IsEnabled = false;
            }
        }

        private void GuildCensusScreen_BtnBack_OnClick(AControl c)
        {
            var guild = CoreBusServices.Get<ClientState>()?.GuildCache;
            var hasGuild = guild is not null && guild.HasGuild;

            // Routes back by guild state: an active guild returns to its Info page, a guild in any
            // other state to the pending page, and no guild to the landing page.
            if (hasGuild && guild.GuildState == EGuildState.Active)
            {
                GuildInfoScreen_ShowInfo();
            }
            else if (hasGuild && guild.GuildState != EGuildState.Active)
            {
                GuildPendingScreen_Show();
            }
            else
            {
                NoGuild_Show();
            }
        }

        #endregion
    }
}
