/*
 * A modal window lists a player's account notes three at a time, with paging buttons and buttons
 * for adding entries. ReceiveNotesPacket replaces the note list from a server packet and records
 * the player serial. It then returns to the main page, which shows the buttons, resets to the
 * first note and rebuilds the note panels. Any action other than None hides every main-page button
 * and the note panels. Closing plays a sound and then runs the optional callback.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Packets.Admin;

#endregion

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowAccountNotes : Frame
    {
        private readonly Label _Caption;

        /// <summary>
        /// Holds every main-page button, including the close button, so EnableMainPageControls can
        /// show or hide them all together.
        /// </summary>
        private readonly List<AControl> _BtnsOnMainPage = new List<AControl>();

        private readonly AControl _BtnPrevPage;
        private readonly AControl _BtnNextPage;
        private readonly Action _OnClose;

        /// <summary>
        /// Stays Serial.MinusOne until the first packet arrives, so an Add request sent before then
        /// carries that serial.
        /// </summary>
        private Serial _SerialPlayer = Serial.MinusOne;

        /// <summary>
        /// Null until the first packet arrives; UpdateNotesOnScreen treats null as zero notes
        /// through the ?? 0 checks.
        /// </summary>
        private List<OneAccountNote> _Notes;
        /// <summary>
        /// Index in _Notes of the top note on screen; it starts at 0 and paging moves it in steps
        /// of 3, so it stays a multiple of 3.
        /// </summary>
        private int _FirstNoteIndex;

        internal UiWindowAccountNotes(Action onClose = null)
            : base(280, 175)
        {
            Layer = UILayer.OverDefault;
            _OnClose = onClose;

            IsModal = true;
            BevelAmount = 129;

            HueEdge = Colors.SkillBlueDark;
            HueFill = Colors.SkillBlueDark;

            _BtnsOnMainPage.Add(this.CreateButton_Close(CloseButton_OnClick));

            _Caption = ChildAdd(0, 5, new Label(Width, 12, Html.Build(Html.Center, Html.SpanLargeDdd, "Account Notes")) { DrawTextShadow = true });

            _BtnsOnMainPage.Add(this.CreateButton_Standard(3, Height - 15, 38, 12, Html.Build(Html.SpanDefault000, "Note"), Colors.GreyMedium, onClick: BtnAddNote_OnClick));
            _BtnsOnMainPage.Add(this.CreateButton_Standard(43, Height - 15, 38, 12, Html.Build(Html.SpanDefault000, "Warn"), Colors.GreyMedium, onClick: BtnAddWarning_OnClick));
            _BtnsOnMainPage.Add(this.CreateButton_Standard(83, Height - 15, 38, 12, Html.Build(Html.SpanDefault000, "Mute"), Colors.GreyMedium, onClick: BtnAddMute_OnClick));
            _BtnsOnMainPage.Add(this.CreateButton_Standard(123, Height - 15, 38, 12, Html.Build(Html.SpanDefault000, "Ban"), Colors.GreyMedium, onClick: BtnAddBan_OnClick));

            _BtnsOnMainPage.Add(_BtnPrevPage = this.CreateButton_Standard(Width - 63, Height - 15, 29, 12, Html.Build(Html.SpanDefault000, "Prev"), Colors.GreyMedium, onClick: BtnPrevPage_OnClick));
            _BtnsOnMainPage.Add(_BtnNextPage = this.CreateButton_Standard(Width - 32, Height - 15, 29, 12, Html.Build(Html.SpanDefault000, "Next"), Colors.GreyMedium, onClick: BtnNextPage_OnClick));

            // Starts on the main page; with no notes loaded yet the count is 0, so both paging
            // buttons end up hidden.
            SwitchPage(EAccountAction.None);
        }

        /// <summary>
        /// Only None shows the main page; every other listed action hides it, and an unlisted value
        /// changes nothing.
        /// </summary>
        private void SwitchPage(EAccountAction action)
        {
            switch (action)
            {
                case EAccountAction.None: EnableMainPageControls(true); break;
                case EAccountAction.Note: EnableMainPageControls(false); break;
                case EAccountAction.Warn: EnableMainPageControls(false); break;
                case EAccountAction.Mute: EnableMainPageControls(false); break;
                case EAccountAction.Ban: EnableMainPageControls(false); break;
            }
        }

        private void EnableMainPageControls(bool enable)
        {
            if (enable)
            {
                foreach (AControl c in _BtnsOnMainPage)
                {
                    c.IsEnabled = c.IsVisible = true;
                }
                // Showing the main page always returns to the first three notes, including after
                // each received packet.
                _FirstNoteIndex = 0;
                UpdateNotesOnScreen(true);
            }
            else
            {
                foreach (AControl c in _BtnsOnMainPage)
                {
                    c.IsEnabled = c.IsVisible = false;
                }
                UpdateNotesOnScreen(false);
            }
        }

        private void BtnAddNote_OnClick(AControl c)
        {
            // Sends an Add request for the current player serial; nothing in this method changes
            // _Notes or the panels on screen.
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgAccountNote(_SerialPlayer, EAccountNoteRequest.Add, null, EAccountAction.Note, null, "Test comment."));
        }
        private void BtnAddWarning_OnClick(AControl c)
        {
        }
        private void BtnAddMute_OnClick(AControl c)
        {

        }
        private void BtnAddBan_OnClick(AControl c)
        {

        }

        private void BtnPrevPage_OnClick(AControl c)
        {
            // Steps back one page and clamps at zero, e.g. index 3 becomes 0.
            _FirstNoteIndex -= 3;
            if (_FirstNoteIndex < 0)
            {
                _FirstNoteIndex = 0;
            }

            UpdateNotesOnScreen(true);
        }

        private void BtnNextPage_OnClick(AControl c)
        {
            // There is no upper clamp here; instead, UpdateNotesOnScreen hides Next once no notes
            // remain past this page.
            _FirstNoteIndex += 3;
            UpdateNotesOnScreen(true);
        }

        internal override void Initialize()
        {
            base.Initialize();
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Open);
            // Centres the window on the user interface.
            Position = new Point((UserInterface.Width - Width) / 2, (UserInterface.Height - Height) / 2);
        }

        internal override void Dispose()
        {
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Close);
            // The callback runs before base.Dispose, while the window still exists.
            _OnClose?.Invoke();
            base.Dispose();
        }

        private void CloseButton_OnClick(AControl c)
        {
            Dispose();
        }

        internal override bool HandlesMouseInput => true;

        private class OneAccountNote
        {
            internal readonly EAccountAction NoteType;
            internal readonly string Value;
            internal readonly string Comment;
            internal readonly DateTime Created;
            internal readonly DateTime Modified;
            internal readonly string AddedBy;

            internal OneAccountNote(EAccountAction noteType, string value, string comment, DateTime created, DateTime modified, string addedBy)
            {
                NoteType = noteType;
                Value = value;
                Comment = comment;
                Created = created;
                Modified = modified;
                AddedBy = addedBy;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch by reading notes until GetNote returns false, then shows
        /// the main page again at the first note.
        /// </summary>
        internal void ReceiveNotesPacket(SmsgAccountNote packet)
        {
            _SerialPlayer = packet.PlayerSerial;

            _Notes = new List<OneAccountNote>();
            while (packet.GetNote(out EAccountAction type, out string value, out string comment, out DateTime created, out DateTime modified, out string addedBy))
            {
                _Notes.Add(new OneAccountNote(type, value, comment, created, modified, addedBy));
            }

            SwitchPage(EAccountAction.None);
        }

        private void UpdateNotesOnScreen(bool showNotes)
        {
            const int HEIGHT = 16;
            int y = HEIGHT;

            // Only the note panels are disposed; the buttons and the caption are left in place.
            foreach (AControl toDispose in Children)
            {
                (toDispose as UiWindowAccountNote)?.Dispose();
            }

            if (showNotes)
            {
                // Draws up to three 47-pixel panels at y 16, 64 and 112, spaced 48 apart, so the
                // third ends at 159, just above the button row at Height - 15 = 160.
                for (int i = 0; i < 3; i++)
                {

                    int indexInNotes = _FirstNoteIndex + i;
                    // Stops early on a short last page, or right away when no notes are loaded.
                    if (indexInNotes >= (_Notes?.Count ?? 0))
                    {
                        break;
                    }

                    OneAccountNote n = _Notes[indexInNotes];
                    ChildAdd(3, y, new UiWindowAccountNote(Width - 6, 47, n.NoteType, n.Value, n.Comment, n.Created, n.Modified, n.AddedBy));
                    y += 48;
                }
                // Prev shows on any page but the first. Next shows only if notes lie past this
                // page: with 5 notes, index 0 gives 3 < 5 (shown), and index 3 gives 6 < 5
                // (hidden).
                _BtnPrevPage.IsVisible = _BtnPrevPage.IsEnabled = (_FirstNoteIndex != 0);
                _BtnNextPage.IsVisible = _BtnNextPage.IsEnabled = ((_FirstNoteIndex + 3) < (_Notes?.Count ?? 0));
            }
        }
    }
}
