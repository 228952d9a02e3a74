/*
 * Shows a modal, centred window that lists achievement definitions with their unlock state and
 * progress. It can show the current character's view or the account view. Initialize centres the
 * window, builds the fixed controls once and then fills the scroll container. The toggle button
 * flips _ShowAccountAchievements and refills only the list, title, played-time label and count.
 * _ShowAchievements depends on _BuildControls having run first, because it writes into the labels,
 * button and container that _BuildControls creates. Dispose plays the close sound and reports the
 * window to the caller's callback before the base teardown.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Achievements;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowAchievements : Frame
    {
        /// <summary>
        /// Invoked from Dispose with this window, so the caller learns when the window closes,
        /// whether through the Close button or otherwise.
        /// </summary>
        private readonly Action<AControl> _OnClose;
        /// <summary>
        /// Fixed at construction; selects both the window size and the button height used by the
        /// layout in _BuildControls.
        /// </summary>
        private readonly bool             _IsHiRes;

        private ContainerScrollable _Container;
        /// <summary>
        /// False means the character view (only definitions whose GameID matches the running game);
        /// true means the account view (every definition).
        /// </summary>
        private bool                _ShowAccountAchievements;
        private Button              _BtnShowMore;
        private Label               _WindowTitle;
        private Label               _LabelPlayedTime;
        private Label               _AchievementCount;

        #region Factory Methods
        /// <summary>
        /// Creates the window and adds it to the UI root; the value returned is whatever ChildAdd
        /// hands back for the new child.
        /// </summary>
        internal static UiWindowAchievements Show(Action<AControl> onClose, bool isHiRes)
        {
            return CoreBusServices.Get<UserInterface>(true).ChildAdd(new UiWindowAchievements(onClose, isHiRes));
        }
        #endregion

        internal override bool HandlesMouseInput => true;

        /// <summary>
        /// Starts at position (0, 0); the real position is computed in Initialize once the UI size
        /// can be read.
        /// </summary>
        internal UiWindowAchievements(Action<AControl> onClose, bool isHiRes) : base(0, 0)
        {
            _OnClose = onClose;
            _IsHiRes = isHiRes;

            if (_IsHiRes)
            {
                Width  = 300;
                Height = 260;
            }
            else
            {
                Width  = 280;
                Height = 190;
            }

            Layer       = UILayer.Top;
            IsModal     = true;
            BevelAmount = 129;

            HueEdge = BELRIRA.Assets.Colors.UiNeutralShadow;
            HueFill = BELRIRA.Assets.Colors.UiNeutralShadow;
        }

        internal override void Initialize()
        {
            base.Initialize();

            CoreBusServices.Get<AudioService>(true).PlaySoundEffect(ELegacySound.UI_Sheet_Open);
            // Centres the window on the UI; e.g. a 640-wide UI and the 300-wide hi-res window give
            // x = (640 - 300) / 2 = 170.
            Position = new Point((UserInterface.Width - Width) / 2, (UserInterface.Height - Height) / 2);
            this._BuildControls();

            // Every Initialize opens in the character view, regardless of the last view chosen.
            _ShowAccountAchievements = false;
            this._ShowAchievements();
        }

        internal override void Dispose()
        {
            CoreBusServices.Get<AudioService>(true).PlaySoundEffect(ELegacySound.UI_Sheet_Close);
            _OnClose?.Invoke(this);
            base.Dispose();
        }

        private void _BuildControls()
        {
            // Clears existing children first, so a second build replaces the controls instead of
            // stacking duplicates.
            this.ChildrenClear();

            _WindowTitle = ChildAdd(0, 3, new Label(Width, 12, string.Empty) {DrawTextShadow = true});
            _LabelPlayedTime = ChildAdd(0, 15, new Label(Width, 10, string.Empty));

            var btnSize = _IsHiRes ? 15 : 12;

            // Close sits bottom-right: hi-res x = 300 - 86 = 214, y = 260 - 19 = 241; Show All
            // mirrors it at x = 4.
            UiCtors.CreateButton_Standard(this, Width - 82 - 4, Height - (btnSize + 4), 82, btnSize, AutoLocalizeNumbers.Localize(LocIdx.Close), BELRIRA.Assets.Colors.UiNeutralShadowOffset, null, BtnClose_OnClick);
            _BtnShowMore = UiCtors.CreateButton_Standard(this, 4, Height - (btnSize + 4), 82, btnSize, AutoLocalizeNumbers.Localize(LocIdx.ShowAll), BELRIRA.Assets.Colors.UiNeutralShadowOffset, null, BtnShowAll_OnClick);

            // Spans the full inner width just above the bottom edge; its caption is the
            // completed/total count written at the end of _ShowAchievements.
            _AchievementCount = UiCtors.CreateLabel(this, string.Empty, 4, Height - (btnSize + 2), Width - 8, 10, true);

            if (_IsHiRes)
            {
                // Hi-res list area runs from y 28 for 210 px, ending at 238, just above the
                // buttons at 241; low-res runs from y 24 for 149 px, ending at 173, just above its
                // buttons at 174.
                _Container = ChildAdd(4, 28, new ContainerScrollable(Width - 8, Height - 50, BELRIRA.Assets.Colors.Blackish, BELRIRA.Assets.Colors.UiNeutralShadow));
            }
            else
            {
                _Container = ChildAdd(4, 24, new ContainerScrollable(Width - 8, Height - 41, BELRIRA.Assets.Colors.Blackish, BELRIRA.Assets.Colors.UiNeutralShadow));
            }
        }

        private void _ShowAchievements()
        {
            // Sets the title and played-time text for the current view; the toggle button's
            // caption names the other view it would switch to.
            if (_ShowAccountAchievements)
            {
                _WindowTitle.Caption = Html.Build(
                    Html.Center,
                    Html.SpanLargeEeeOutline,
                    AutoLocalizeNumbers.Localize(LocIdx.AccountAchievements)
                );

                var value = CoreBusServices.Get<ClientState>(true).AccountPlayedTime;
                _LabelPlayedTime.Caption = Html.Build(
                    Html.Center,
                    Html.SpanDefaultEeeOutline,
                    AutoLocalizeNumbers.Localize(LocIdx.AccountPlayedTimeDHMS, value.Days, value.Hours, value.Minutes, value.Seconds)
                );

                _BtnShowMore.Caption = AutoLocalizeNumbers.Localize(LocIdx.CharacterOnly);
            }
            else
            {
                _WindowTitle.Caption = Html.Build(
                    Html.Center,
                    Html.SpanLargeEeeOutline,
                    AutoLocalizeNumbers.Localize(LocIdx.CharacterAchievements)
                );

                var value = CoreBusServices.Get<ClientState>(true).PlayerPlayedTime;
                _LabelPlayedTime.Caption = Html.Build(
                    Html.Center,
                    Html.SpanDefaultEeeOutline,
                    AutoLocalizeNumbers.Localize(LocIdx.CharacterPlayedTimeDHMS, value.Days, value.Hours, value.Minutes, value.Seconds)
                );

                _BtnShowMore.Caption = AutoLocalizeNumbers.Localize(LocIdx.ShowAll);
            }

            var gameId    = GameSafe.GameID;
            var account   = CoreBusServices.Get<ClientState>(true).AchievementsAccount;
            var character = CoreBusServices.Get<ClientState>(true).AchievementsCharacter;

            // Clears the previous entries so that toggling the view rebuilds the list instead of
            // appending to it.
            _Container.RemoveAllContainerItems();

            var completedCount = 0;
            var totalCount = 0;
            foreach (var def in AchievementList.All)
            {
                // In the account view every definition is counted and shown; in the character view
                // only definitions of the running game are.
                if (_ShowAccountAchievements || gameId == def.GameID)
                {
                    totalCount++;

                    // Both statuses are looked up because GetProgressString may need either.
                    // FirstOrDefault gives null when there is no entry, and null is what marks an
                    // achievement as locked.
                    var achievementAccountStatus = account.Where(d => d.ID == def.ApiID).FirstOrDefault();
                    var achievementCharacterStatus = character.Where(d => d.ID == def.ApiID).FirstOrDefault();

                    // The unlocked state comes only from the list that matches the current view.
                    var status = _ShowAccountAchievements ? achievementAccountStatus : achievementCharacterStatus;
                    var isUnlocked = status != null;

                    // Row is 34 px tall by default: name at y 2, description at y 11, status and
                    // progress sharing y 26; it grows by 8 when a played-time line is added.
                    var frame = new Frame(_Container.WidthForItems, 34)
                    {
                        HueFill         = isUnlocked ? BELRIRA.Assets.Colors.White : BELRIRA.Assets.Colors.GreyMedium,
                        DrawEdge        = false,
                        CustomLocalCoordinates = true,
                    };

                    frame.CreateLabel(
                        Html.Build(Html.SpanLarge111, def.Name),
                        2, 2, frame.Width - 4, 10,
                        collapse: true
                    );

                    frame.CreateLabel(
                        Html.Build(Html.SpanOldDefault111, def.Description),
                        2, 11, frame.Width - 4, 10,
                        collapse: true
                    );

                    var spanText = isUnlocked ? Html.SpanSmall4a4 : Html.SpanSmall444;
                    if (isUnlocked)
                    {
                        completedCount++;

                        // Shows the formatted unlock date when the status carries one, otherwise a
                        // plain "complete" text.
                        var date = status.HasUnlockedDate ? AutoLocalizeNumbers.Localize(LocIdx.UnlockedDate, status.UnlockedDate.ToString(Html.DateTimeMMMdyyyy)) : AutoLocalizeNumbers.Localize(LocIdx.Complete);
                        frame.CreateLabel(
                            Html.Build(Html.Right, spanText, date),
                            2, 26, frame.Width - 4, 10,
                            collapse: false
                        );

                        if (status.HasUnlockedPlayedTime)
                        {
                            // Makes room for the extra right-aligned line at y 34, which would
                            // otherwise fall outside the 34 px row.
                            frame.Height += 8;

                            // Converts stored seconds into parts; e.g. 90061 seconds gives 1 day,
                            // 1 hour, 1 minute, 1 second.
                            var timeSpan = TimeSpan.FromSeconds(status.UnlockPlayedTimeSeconds);
                            var unlockPlayedTime = AutoLocalizeNumbers.Localize(LocIdx.UnlockedPlayedTimeDHMS, timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                            frame.CreateLabel(
                                Html.Build(Html.Right, spanText, unlockPlayedTime),
                                2, 34, frame.Width - 4, 10,
                                collapse: false
                            );
                        }
                    }

                    // The progress line appears only for the running game's definitions or for
                    // per-account ones. In the account view, per-player definitions of other games
                    // get none. It is left-aligned at y 26, on the same row as the right-aligned
                    // date.
                    if (gameId == def.GameID || def.Criteria == EAchievementCriteria.PerAccount)
                    {
                        if (isUnlocked)
                        {
                            string progressString = null;
                            // Unlocked per-player entries still show their counter; unlocked
                            // entries with any other criteria show only an "unlocked" flag text.
                            if (def.Criteria == EAchievementCriteria.PerPlayer)
                            {
                                progressString = GetProgressString(gameId, def, achievementAccountStatus, achievementCharacterStatus);
                            }
                            else
                            {
                                progressString = AutoLocalizeNumbers.Localize(LocIdx.FlagUnlocked);
                            }

                            frame.CreateLabel(
                                Html.Build(Html.Left, Html.SpanSmall444, progressString),
                                2, 26, frame.Width - 4, 10,
                                collapse: true
                            );
                        }
                        else
                        {
                            var progressString = GetProgressString(gameId, def, achievementAccountStatus, achievementCharacterStatus);
                            frame.CreateLabel(
                                Html.Build(Html.Left, spanText, progressString),
                                2, 26, frame.Width - 4, 10
                            );
                        }
                    }

                    _Container.AddContainerItem(frame);
                }
            }

            //Count
            _AchievementCount.Caption = Html.Build(
                Html.Center,
                Html.SpanDefaultEeeOutline,
                completedCount, "/", totalCount, " ", AutoLocalizeNumbers.Localize(LocIdx.Completed)
            );
        }

        /// <summary>
        /// Builds "label: current/target". The label is the character text only for a per-player
        /// definition of the running game; otherwise it is the account-wide text. A missing status
        /// counts as 0, e.g. EventValue 7 with TriggerValue 10 gives "&lt;label&gt;: 7/10".
        /// Criteria other than PerAccount or PerPlayer give an unlabelled "0/N", and an unhandled
        /// VarType gives the unknown-progress text.
        /// </summary>
        private string GetProgressString(int gameID, AchievementDefinition def, AchievementStatus account, AchievementStatus character)
        {
            var playerLabel = (gameID == def.GameID && def.Criteria == EAchievementCriteria.PerPlayer ? AutoLocalizeNumbers.Localize(LocIdx.Character) : AutoLocalizeNumbers.Localize(LocIdx.AccountWide));

            switch (def.VarType)
            {
                case EAchievementVarType.AsBitfield:
                    // For bitfields the target is the number of trigger flags, and the current
                    // value comes from NumberOfSetBits on the stored EventValue.
                    if (def.Criteria == EAchievementCriteria.PerAccount)
                    {
                        var count = account != null ? account.EventValue.NumberOfSetBits() : 0;
                        return $"{playerLabel}: {count}/{def.TriggerFlags.Length}";
                    }
                    else if (def.Criteria == EAchievementCriteria.PerPlayer)
                    {
                        var count = character != null ? character.EventValue.NumberOfSetBits() : 0;
                        return $"{playerLabel}: {count}/{def.TriggerFlags.Length}";
                    }
                    return $"0/{def.TriggerFlags.Length}";
                case EAchievementVarType.AsIntAccumulating:
                case EAchievementVarType.AsIntMaximumValue:
                    // Accumulating and maximum-value counters share one path: the stored
                    // EventValue compared against the single TriggerValue.
                    if (def.Criteria == EAchievementCriteria.PerAccount)
                    {
                        var count = account != null ? account.EventValue : 0;
                        return $"{playerLabel}: {count}/{def.TriggerValue}";
                    }
                    else if (def.Criteria == EAchievementCriteria.PerPlayer)
                    {
                        var count = character != null ? character.EventValue : 0;
                        return $"{playerLabel}: {count}/{def.TriggerValue}";
                    }
                    return $"0/{def.TriggerValue}";
            }

            return AutoLocalizeNumbers.Localize(LocIdx.UnknownProgress);
        }

        private void BtnClose_OnClick(AControl c) 
        {
            // Disposing plays the close sound and fires the _OnClose callback.
            this.Dispose();
        }

        private void BtnShowAll_OnClick(AControl c)
        {
            // Only the view flag changes; the controls stay and _ShowAchievements rewrites their
            // captions and the list.
            _ShowAccountAchievements = !_ShowAccountAchievements;
            this._ShowAchievements();
        }
    }
}
