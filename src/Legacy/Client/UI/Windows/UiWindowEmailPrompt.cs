/*
 * Runs a modal prompt for the account's contact email and opt-ins. The constructor subscribes to
 * account data events, and Initialize builds the controls and then requests the current data. When
 * the reply arrives, the fields are filled in and the buttons at the bottom are rebuilt. Submit
 * checks the address, sends it with both opt-ins and turns the main email prompt off; Remove sends
 * an empty address and turns it back on. Every exit path disposes the window, which unsubscribes
 * from the event, before calling the close callback.
 */
using System.Net.Mail;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Packets.Account;
using BELRIRA.Packets.Login;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowEmailPrompt : Frame
    {
        private TextEntry _TextEmail;
        private UiCheckbox _CheckNewsletter, _CheckTesting;
        private AControl[] _SubmitBtns;
        /// <summary>
        /// Called after the window is disposed; its argument is true only when an address was
        /// submitted.
        /// </summary>
        private readonly CloseEmailPromptHandler _OnClose;

        internal static void Show(CloseEmailPromptHandler onClose)
        {
            var ui = CoreBusServices.Get<UserInterface>();
            // Removing any existing instance first means at most one prompt of this type is open
            // at a time.
            ui.RemoveControl<UiWindowEmailPrompt>();
            ui.ChildAdd<UiWindowEmailPrompt>(2, 2, new UiWindowEmailPrompt(onClose));
        }

        internal override bool HandlesMouseInput => true;
        internal override bool DrawShadow => true;
        internal override bool DimBehind => true;

        private UiWindowEmailPrompt(CloseEmailPromptHandler onClose) : base(280, 220, null, null)
        {
            Layer = UILayer.Top;
            _OnClose = onClose;
            IsModal = true;
            BevelAmount = 130;
            HueEdge = Colors.UiNeutralShadow;
            HueFill = Colors.UiNeutralShadow;
            // Subscribed here and unsubscribed in Dispose, so every exit path must go through
            // Dispose or the handler keeps this window alive.
            EventSink.AccountDataReceived += EventSink_AccountMessageReceived;
        }

        internal override void Initialize()
        {
            base.Initialize();

            // Centering replaces the position given in Show.
            CenterThisControlOnScreen();

            UiCtors.CreateButton_Close(this, BtnClose_MouseClick);

            ChildAdd<Label>(7, 6, new Label(Width - 14, 10, Html.SpanLargeEee + LoginLang.UpdateContactInformation(), true) { DrawTextShadow = true });
            ChildAdd<Label>(7, 19, new Label(Width - 14, 10, Html.SpanDefaultEee + LoginLang.UpdateContactInformationSub(), true) { DrawTextShadow = true });

            var x = 20;
            // Places the email row 6 pixels under the subtitle label, which is the last child
            // added so far.
            var y = ChildLast.Bottom + 6;
            ChildAdd<Label>(x + 7, y + 3, new Label(40, 10, Html.SpanDefaultEee + LoginLang.EmailAddress(), true) { DrawTextShadow = true });
            _TextEmail = UiCtors.CreateTextEntry(this, x + 40, y, 160, 12, string.Empty, LegacyConfig.MaxCharCountEmail);
            _TextEmail.LeadingHtmlTag = Html.SpanSmall000;
            ChildAdd<Label>(x + 7, y + 16, new Label(160, 10, Html.SpanDefaultEee + LoginLang.NotifyMeNewsLetter(), true) { DrawTextShadow = true });
            _CheckNewsletter = ChildAdd<UiCheckbox>(x + 146, y + 14, new UiCheckbox(24, 13));
            // Newsletter starts checked, matching the default the data handler applies when no
            // email is stored.
            _CheckNewsletter.Value = true;
            ChildAdd<Label>(x + 7, y + 30, new Label(160, 10, Html.SpanDefaultEee + LoginLang.NotifyMeTest(), true) { DrawTextShadow = true });
            _CheckTesting = ChildAdd<UiCheckbox>(x + 146, y + 28, new UiCheckbox(24, 13));

            // Builds the initial single Join button, since the text box is still empty.
            RefreshSubmitButtons();

            // Sent after every control exists, because the response handler writes into the text
            // box and checkboxes.
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgAccountDataRequest());
        }

        internal override void Dispose()
        {
            EventSink.AccountDataReceived -= EventSink_AccountMessageReceived;
            base.Dispose();
        }

        private void EventSink_AccountMessageReceived(SmsgAccountDataResponse p)
        {
            _TextEmail.Text = p.Email;

            // With no stored email, the newsletter box defaults to checked instead of using the
            // stored opt-in flag.
            if (string.IsNullOrEmpty(p.Email))
            {
                _CheckNewsletter.Value = true;
            }
            else
            {
                _CheckNewsletter.Value = p.OptInNewsletter;
            }

            _CheckTesting.Value = p.OptInTesting;
            // A filled email adds the Remove button next to Join.
            RefreshSubmitButtons();
        }

        private void BtnClear_MouseClick(AControl c)
        {
            EmailPrompt_OnClear();
            // Dispose runs before the callback, so the callback sees the window already closed and
            // unsubscribed.
            Dispose();
            _OnClose?.Invoke(false);
        }

        private void BtnSubmit_MouseClick(AControl c)
        {
            // An invalid address shows a message box and leaves the prompt open for correction.
            if (!ValidateEmail(_TextEmail.Text))
            {
                Msgbox.Show(LoginLang.MsgInvalidEmail(_TextEmail.Text));
                return;
            }

            EmailPrompt_OnAccept(_TextEmail.Text, _CheckNewsletter.Value, _CheckTesting.Value);
            Dispose();
            _OnClose?.Invoke(true);
        }

        private void BtnClose_MouseClick(AControl c)
        {
            Dispose();
            _OnClose?.Invoke(false);
        }

        /// <summary>
        /// MailAddress also accepts forms such as a display name followed by the address in angle
        /// brackets, and its Address property then holds only the bare address. The equality check
        /// therefore rejects anything but a bare address, and parse failures are caught as invalid.
        /// </summary>
        private bool ValidateEmail(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            try
            {
                var addr = new MailAddress(address);
                return addr.Address == address;
            }
            catch
            {
                return false;
            }
        }

        private void RefreshSubmitButtons()
        {
            // Old buttons are disposed before new ones are created, so repeated refreshes never
            // stack buttons.
            if (_SubmitBtns != null)
            {
                foreach (var c in _SubmitBtns)
                {
                    c.Dispose();
                }
            }

            if (string.IsNullOrEmpty(_TextEmail.Text))
            {
                // With Width 280, (280 - 80) / 2 = 100 centers a single 80-pixel Join button, 18
                // pixels above the bottom edge.
                _SubmitBtns = new AControl[1]
                {
                    UiCtors.CreateButton_Standard(this, (Width - 80) / 2, Height - 18, 80, 15, GlobalLang.UIAccJoin(), Colors.RangerGreen, Colors.EdgeBlack, BtnSubmit_MouseClick),
                };
            }
            else
            {
                // Shifting by 41 places Join at x 59 and Remove at x 141, leaving a 2-pixel gap
                // between the two 80-pixel buttons.
                _SubmitBtns = new AControl[2]
                {
                    UiCtors.CreateButton_Standard(this, (Width - 80) / 2 - 41, Height - 18, 80, 15, GlobalLang.UIAccJoin(), Colors.RangerGreen, Colors.EdgeBlack, BtnSubmit_MouseClick),
                    UiCtors.CreateButton_Standard(this, (Width - 80) / 2 + 41, Height - 18, 80, 15, GlobalLang.UIAccRemove(), Colors.GreyMedium, Colors.EdgeBlack, BtnClear_MouseClick),
                };
            }
        }

        private void EmailPrompt_OnAccept(string email, bool newsletter, bool testing)
        {
            var packets = CoreBusServices.Get<ClientPacketHandlers>();
            packets?.Send(new CmsgEmail(packets?.Encryption, email, newsletter, testing));
            CoreBusServices.Get<ClientPacketHandlers>().SetEmailPrompts(promptForEmail: false);
        }

        private void EmailPrompt_OnClear()
        {
            var packets = CoreBusServices.Get<ClientPacketHandlers>();
            // Clearing sends an empty address with both opt-ins off, and the main email prompt is
            // enabled again.
            packets?.Send(new CmsgEmail(packets.Encryption, string.Empty, false, false));
            CoreBusServices.Get<ClientPacketHandlers>().SetEmailPrompts(promptForEmail: true);
        }

        internal delegate void CloseEmailPromptHandler(bool didSignUpForNewsletter);
    }
}
