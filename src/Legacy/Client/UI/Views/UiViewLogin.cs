/*
 * Builds the login screen's pages inside one view: the login form, the new-account form,
 * date-of-birth entry, a scrollable agreement text and a single news article. Only one page exists
 * at a time, because switching pages clears every child before the next page is built. The fields
 * for the current page's controls are nulled when that page is destroyed. Button handlers pass the
 * typed values to the owning ModeLogin. They disable every control while it works and enable them
 * again only when it returns false. Update polls the agreement page so the accept button can show
 * whether the text has been scrolled to the end.
 */
namespace BELRIRA.Legacy.Client.UI.Views
{
    using Microsoft.Xna.Framework;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using BELRIRA.Assets;
    using BELRIRA.Core;
    using BELRIRA.Core.Data;
    using BELRIRA.Core.UI;
    using BELRIRA.Core.UI.Controls;
    using BELRIRA.Core.UI.Controls.Stacks;
    using BELRIRA.Core.Utilities;
    using BELRIRA.Legacy.Client.Modes;
    using BELRIRA.Legacy.Client.UI.Controls;
    using BELRIRA.Legacy.Client.UI.Social;
    using BELRIRA.Legacy.Client.UI.Windows;
    using BELRIRA.Legacy.Systems.News;

    // ==== ==== ==== ==== ==== ====

    internal class UiViewLogin : UiAScreen
    {
        // ==== ==== ==== ==== ==== ====
        // Fields and Properties

        private readonly ModeLogin _Mode;

        /// <summary>
        /// Each localized month name is paired with its zero-based index. Month text typed on the
        /// date page is matched against these names, and the date label is built from them.
        /// </summary>
        private Tuple<string, int>[] _Months;
        /// <summary>
        /// These hold the parsed date parts. Null means the entry is empty or could not be parsed;
        /// a value that was parsed but is out of range is still stored and is rejected later by
        /// DoValidateDateOfBirth.
        /// </summary>
        private int? _DateValueMonth = null;
        private int? _DateValueDay = null;
        private int? _DateValueYear = null;
        /// <summary>
        /// This is true only when all three date parts are set and each one passed its range
        /// checks. BtnBirthConfirm_OnClick reads it before handing the date to the mode.
        /// </summary>
        private bool _DateOfBirthIsValid = false;

        // ==== ====

        private bool _OnAgreementPage = false;

        /// <summary>
        /// These values are captured by ShowAgreementPage for the save and agree handlers to use
        /// later. The two CRC values are not checked here; they are passed back unchanged through
        /// _OnAgree.
        /// </summary>
        private string _AgreementName = null;
        private string _SavedAgreement = null;
        private uint _AgreementCRC32;
        private uint _AgreementCRC32B;

        private TextEntry _TextLoginUsername;
        private TextEntry _TextLoginPassword;
        private Button _BtnLoginDoLogin;
        private Button _BtnTitlegotoCreateAccount;
        private Button _BtnTitleOptions;
        private Button _BtnTitleQuit;
        private UiCheckbox _ChkHideUsernameAndPassword;
        private UiCheckbox _ChkSavePassword;

        private TextEntry _TxtNewAccountName;
        private TextEntry _TxtNewAccountPassword0;
        private TextEntry _TxtNewAccountPassword1;
        private Button _BtnNewAccountDoCreate;
        private Button _BtnNewAccountBack;

        private TextEntry _TxtDateMonth;
        private TextEntry _TxtDateDay;
        private TextEntry _TxtDateYear;
        private Label _LblDateResult;

        /// <summary>
        /// The agreement text list and its accept button are read every frame by
        /// AgreementPageUpdate while _OnAgreementPage is set.
        /// </summary>
        private UiListText _TextList;
        private UiButton _BtnAccept;

        /// <summary>
        /// These callbacks are supplied by ShowAgreementPage and invoked by the agree and disagree
        /// buttons.
        /// </summary>
        private Action<string, uint, uint> _OnAgree = null;
        private Action _OnDisagree = null;

        // ---- ----

        internal override Boolean IsHiRes { get { return true; } }
        /// <summary>
        /// The extra "Local" buttons on the login and new-account pages are created only when this
        /// is true, which happens only in debug builds.
        /// </summary>
        internal Boolean AllowLocalServerAccess { get { return Platform.IsDebugBuild; } }

        // ==== ==== ==== ==== ==== ====

        internal UiViewLogin(ModeLogin mode)
            : base(Colors.UiNeutralDarkPurple)
        {
            _Mode = mode;
        }

        // Overrides
        internal override void Initialize()
        {
            base.Initialize();

            // The localized month names arrive as one comma-separated string. Any missing entry
            // falls back to its index as text; for example, a list of ten names leaves entries 10
            // and 11 named "10" and "11".
            string[] temp = AutoLocalizeNumbers.Localize(67).Split(',');
            _Months = new Tuple<string, int>[12];
            for(int index = 0; index < 12; index++)
            {
                _Months[index] = new Tuple<string, int>((temp != null && temp.Length > index) ? temp[index] : index.ToString(), index);
            }

            // The fade object returned here is discarded, and the title page is built right after
            // the fade is started.
            _ = Fader.CreateFadeFromBlack();
            CreateTitlePage();
        }
        internal override void Dispose()
        {
            // The password choice is saved only while the login page still exists.
            // DestroyTitlePage nulls _TextLoginPassword, so on any other page the null-conditional
            // check yields null, which is not false, and the save is skipped.
            if(_ChkSavePassword?.IsDisposed == false && _TextLoginPassword?.IsDisposed == false)
            {
                _Mode.SavePassword(_ChkSavePassword.Value, _TextLoginPassword.Text);
            }

            base.Dispose();
        }

        // ---- ----
        // Overrides

        internal override void Update(Double totalSeconds, Double frameSeconds)
        {
            // The agreement button colour is refreshed before the base update runs for the
            // children.
            if(_OnAgreementPage == true)
            {
                AgreementPageUpdate(totalSeconds, frameSeconds);
            }

            base.Update(totalSeconds, frameSeconds);
        }
        internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
        {
            base.Draw(batch, position, totalSeconds);
        }
        internal void EnableControls()
        {
            foreach(AControl cc in Children)
            {
                cc.IsEnabled = true;
            }
        }
        internal void DisableControls()
        {
            foreach(AControl cc in Children)
            {
                cc.IsEnabled = false;
            }
        }
        // Overrides
        internal override void KeyboardReturn(Int32 textID, String text)
        {
            // Return moves focus along each form: username to password and then log in, or new
            // account name to the first password, the second password and then create. With focus
            // anywhere else, including the date entries, only the base handling runs.
            if(UserInterface.KeyboardFocusControl == _TextLoginUsername)
            {
                UserInterface.KeyboardFocusControl = _TextLoginPassword;
            }
            else if(UserInterface.KeyboardFocusControl == _TextLoginPassword)
            {
                LogInButton_OnClick(null);
            }

            else if(UserInterface.KeyboardFocusControl == _TxtNewAccountName)
            {
                UserInterface.KeyboardFocusControl = _TxtNewAccountPassword0;
            }
            else if(UserInterface.KeyboardFocusControl == _TxtNewAccountPassword0)
            {
                UserInterface.KeyboardFocusControl = _TxtNewAccountPassword1;
            }
            else if(UserInterface.KeyboardFocusControl == _TxtNewAccountPassword1)
            {
                BtnNewAccountCreate_OnClick(null);
            }

            base.KeyboardReturn(textID, text);
        }

        // ---- ---- ---- ---- ---- ----
        // ---- ---- ---- ---- ---- ----

        private void CreateTitlePage()
        {
            // The 320 by 200 login panel is centred below the logo, which is placed at y 40, and
            // the disclaimer is shown.
            Frame backdrop = CreateBackdrop(true, new Point(320, 200), 40);
            // All rows sit in one vertical stack with 5 pixels between them. Empty StackSpacer
            // entries act as gaps. The assignments inside the chain store the controls that the
            // handlers and KeyboardReturn use later.
            _ = backdrop
                .ChildAdd(new VStack(backdrop.Width, backdrop.Height, 5))

                .ChildAddStack(new StackSpacer(0, 0))
                
                .ChildAddStack(new Label(backdrop.Width, 0,
                        Html.Build(Html.Center, Html.SpanLargeGold, AutoLocalizeNumbers.Localize(17),
                        Html.Break, Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(18)), true).SetDrawTextShadow())

                .ChildAddStack(new StackSpacer(0, 0))

                .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(new Label(70, 20,
                        Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(3)), false).SetDrawTextShadow())
                    .ChildAddStack(_TextLoginUsername = UiCtors.CreateTextEntry(null, 0, 0, 120, 16, _Mode.AccountName, LegacyConfig.MaxCharCountAccountName)))

                .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(new Label(70, 20,
                        Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(4)), false).SetDrawTextShadow())
                    .ChildAddStack(_TextLoginPassword = UiCtors.CreateTextEntry(null, 0, 0, 120, 16, (Settings.SavePassword == true && String.IsNullOrEmpty(Settings.SavedPassword) == false) ? Settings.SavedPassword : String.Empty, LegacyConfig.MaxCharCountPassword, isPassword: true)))

                .ChildAddStack(new HStack(backdrop.Width - 10, 14, 2)
                    .ChildAddStack(new Label(backdrop.Width, 10,
                        Html.Build(Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(19)), true).SetDrawTextShadow())
                    .ChildAddStack(_ChkHideUsernameAndPassword = (UiCheckbox)new UiCheckbox(24, 14, Settings.StreamerMode).SubscribeToMouseClickLMB(ChkHideUsernameAndPassword_OnClick)))

                .ChildAddStack(new HStack(backdrop.Width - 10, 14, 2)
                    .ChildAddStack(new Label(backdrop.Width, 10,
                        Html.Build(Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(214)), true).SetDrawTextShadow())
                    .ChildAddStack(_ChkSavePassword = (UiCheckbox)new UiCheckbox(24, 14, Settings.SavePassword).SubscribeToMouseClickLMB(ChkSavePassword_OnClick)))

                .ChildAddStack(new StackSpacer(0, 0))
                    .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(_BtnLoginDoLogin = UiCtors.CreateButton_TitleScreen(null, 0, 0, 120, 19, Platform.IsDevelopmentServerBuild?"Dev Server":"Log In", LogInButton_OnClick))
                    .ChildAddStack((AllowLocalServerAccess == true) ? UiCtors.CreateButton_TitleScreen(null, 0, 40, 54, 19, "Local", LogInButton_Local_OnClick) : null))
                .ChildAddStack(new StackSpacer(0, 0))
                    .ChildAddStack(new HStack(backdrop.Width - 10, 20, 8)
                    .ChildAddStack(_BtnTitlegotoCreateAccount = UiCtors.CreateButton_TitleScreen(null, 0, 0, 132, 19, "Create New Account", BtnTitleGotoCreateAccount_OnClick))
                    .ChildAddStack(_BtnTitleOptions = UiCtors.CreateButton_TitleScreen(null, 0, 0, 64, 19, "Options", BtnTitleOptions_OnClick))
                    .ChildAddStack(_BtnTitleQuit = UiCtors.CreateButton_TitleScreen(null, 0, 0, 64, 19, "Quit", BtnTitleQuit_OnClick)));

            // The news button is added only when the mode holds at least one news item.
            if(_Mode.NewsItems != null && _Mode.NewsItems.Length != 0)
            {
                CreateNewsButton(_Mode.NewsItems);
            }

            // When an account name is already filled in, focus goes straight to the password
            // entry.
            if(String.IsNullOrEmpty(_Mode.AccountName) == false)
            {
                UserInterface.KeyboardFocusControl = _TextLoginPassword;
            }

            _TextLoginUsername.AllowClipboardPaste = true;
            _TextLoginPassword.AllowClipboardPaste = true;

            // The handler is called directly so the saved streamer-mode setting is applied to the
            // newly built entries. Without this call, text would stay visible until the checkbox
            // was clicked.
            ChkHideUsernameAndPassword_OnClick(_ChkHideUsernameAndPassword);
        }
        private Frame CreateBackdrop(Boolean showDisclaimer, Point? containerSize = null, Int32? yTitle = null)
        {
            // With the disclaimer shown, the helper's return value becomes the height used for
            // centring. Without it, the full view height is used.
            Int32 height = showDisclaimer ? ShowDisclaimerAndVersionString(this) : Height;

            // The gold bevel frame is inset 4 pixels on every side of the view.
            _ = UiCtors.CreateFrameBevel(this, 4, 4, Width - 8, Height - 8, Colors.UiNeutralGold, Color.Transparent, 1);

            Icon logo = null;
            // The logo is drawn only when a title y is given, and it is centred horizontally at
            // that y.
            if(yTitle != null)
            {
                IBelriraTexture logoTexture = BelriraTexture.FromFile("Common\\Textures\\medievalands-logo-final.png").GetNamedLocalTexture("logo-hi");
                logo = ChildAdd((Width - logoTexture.LocalWidth) / 2, yTitle.Value, new Icon(logoTexture) { AlwaysDrawAsAlpha = true });
            }

            if(containerSize != null)
            {
                Int32 ccX = containerSize.Value.X;
                Int32 ccY = containerSize.Value.Y;

                Int32 ccBasePosX = (Width - ccX) / 2;
                // The container is centred in the space below the logo. For example, with a height
                // of 600, a container height of 200 and a logo bottom of 140, y is (600 - 200 -
                // 140) / 2 + 140 = 270. Without a logo it would be (600 - 200) / 2 = 200.
                Int32 ccBasePosY = (logo != null) ? ((height - ccY - logo.Bottom) / 2) + logo.Bottom : (height - ccY) / 2;

                return ChildAdd(ccBasePosX, ccBasePosY, new Frame(ccX, ccY, Colors.Blackish, Colors.Grey48) { DrawShadow = true });
            }

            // When no container size is given, nothing is returned and only the bevel and any logo
            // are added; the agreement page relies on this.
            return null;
        }

        private void DestroyTitlePage()
        {
            // Handlers are unsubscribed before the children are cleared. The fields are then
            // nulled so that KeyboardReturn's focus checks and the password save in Dispose no
            // longer match controls that have been removed.
            _BtnTitlegotoCreateAccount.Unsubscribe(BtnTitleGotoCreateAccount_OnClick);
            _BtnTitleOptions.Unsubscribe(BtnTitleOptions_OnClick);
            _BtnTitleQuit.Unsubscribe(BtnTitleQuit_OnClick);
            _BtnLoginDoLogin.Unsubscribe(LogInButton_OnClick);
            ChildrenClear();

            _TextLoginUsername = null;
            _TextLoginPassword = null;
            _BtnLoginDoLogin = null;
            _BtnTitlegotoCreateAccount = null;
            _BtnTitleOptions = null;
            _BtnTitleQuit = null;
        }

        private void ChkHideUsernameAndPassword_OnClick(AControl c)
        {
            // The checkbox value is stored as the persistent streamer-mode setting and then hides
            // or shows the text in both login entries.
            Settings.StreamerMode = (c as UiCheckbox).Value;
            _TextLoginUsername.HideText = Settings.StreamerMode;
            _TextLoginPassword.HideText = Settings.StreamerMode;
        }
        private void ChkSavePassword_OnClick(AControl c)
        {
            // Toggling the checkbox hands the current password to the mode at once, without
            // waiting for a login.
            _Mode.SavePassword((c as UiCheckbox).Value, _TextLoginPassword.Text);
        }
        private void LogInButton_OnClick(AControl c)
        {
            // The save-password settings are written before the login attempt, so they persist
            // even if the attempt fails. When the mode returns true the controls stay disabled.
            DisableControls();
            Settings.SavePassword = _ChkSavePassword.Value;
            Settings.SavedPassword = Settings.SavePassword ? _TextLoginPassword.Text : String.Empty;

            // The third argument is true here and false in the Local handler; that flag is the
            // only difference between the two handlers.
            if(_Mode.BtnLogIn_OnClick(_TextLoginUsername.Text, _TextLoginPassword.Text, true) == false)
            {
                EnableControls();
            }
        }
        private void LogInButton_Local_OnClick(AControl c)
        {
            DisableControls();
            Settings.SavePassword = _ChkSavePassword.Value;
            Settings.SavedPassword = Settings.SavePassword ? _TextLoginPassword.Text : String.Empty;

            if(_Mode.BtnLogIn_OnClick(_TextLoginUsername.Text, _TextLoginPassword.Text, false) == false)
            {
                EnableControls();
            }
        }
        private void BtnTitleGotoCreateAccount_OnClick(AControl c)
        {
            // The title page is removed before the mode is told to go to account creation.
            DestroyTitlePage();
            _Mode.BtnCreateAccountPage_OnClick();
        }
        private void BtnTitleOptions_OnClick(AControl c)
        {
            // The options window opens without leaving or rebuilding this page.
            UiWindowOptions.Show(null);
        }
        private void BtnTitleQuit_OnClick(AControl c)
        {
            _Mode.BtnQuit_OnClick();
        }
        private void BtnNewsItem_OnClick(AControl c)
        {
            // The news article replaces the title page; its back button rebuilds the title page.
            DestroyTitlePage();
            CreateNewsPage(_Mode.NewsItems);
        }

        // ---- ---- ---- ---- ---- ----
        // Account Creator

        internal void ShowNewAccountPage(String account, String password)
        {
            // Frame
            Frame backdrop = CreateBackdrop(true, new Point(320, 200), 40);
            // The form reuses the login layout but adds a second password row, so the mode can
            // compare both entries.
            _ = backdrop
                .ChildAdd(new VStack(backdrop.Width, backdrop.Height, 5))

                .ChildAddStack(new StackSpacer(0, 0))
                .ChildAddStack(new StackSpacer(0, 0))

                .ChildAddStack(new Label(backdrop.Width, 0,
                        Html.Build(Html.Center, Html.SpanLargeGold, AutoLocalizeNumbers.Localize(17),Html.Break,
                        Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(75)), true).SetDrawTextShadow())

                .ChildAddStack(new StackSpacer(0, 0))

                .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(new Label(70, 20,
                        Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(3)), false).SetDrawTextShadow())
                    .ChildAddStack(_TxtNewAccountName = UiCtors.CreateTextEntry(null, 0, 0, 120, 16, account, LegacyConfig.MaxCharCountAccountName)))

                .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(new Label(70, 20,
                        Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(4)), false).SetDrawTextShadow())
                    .ChildAddStack(_TxtNewAccountPassword0 = UiCtors.CreateTextEntry(null, 0, 0, 120, 16, password, LegacyConfig.MaxCharCountPassword, isPassword: true)))
                    
                .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(new Label(70, 20,
                        Html.Build(Html.SpanLargeGold, "Re-Enter"), false).SetDrawTextShadow())
                    .ChildAddStack(_TxtNewAccountPassword1 = UiCtors.CreateTextEntry(null, 0, 0, 120, 16, password, LegacyConfig.MaxCharCountPassword, isPassword: true)))

                .ChildAddStack(new StackSpacer(0, 0))
                    .ChildAddStack(new HStack(backdrop.Width - 10, 20, 4)
                    .ChildAddStack(_BtnNewAccountDoCreate = UiCtors.CreateButton_TitleScreen(null, 0, 0, 120, 19, "Create Account", BtnNewAccountCreate_OnClick))
                    .ChildAddStack((AllowLocalServerAccess == true) ? UiCtors.CreateButton_TitleScreen(null, 0, 40, 54, 19, "Local", BtnNewAccountCreate_Local_OnClick) : null))
                    
                .ChildAddStack(new StackSpacer(0, 0))
                .ChildAddStack(new StackSpacer(0, 0))
                .ChildAddStack(new StackSpacer(0, 0))
                .ChildAddStack(new StackSpacer(0, 0))
                .ChildAddStack(new StackSpacer(0, 0));

            // The back button is placed at the top-left corner of the panel itself rather than in
            // the stack.
            _BtnNewAccountBack = UiCtors.CreateButton_TitleScreen(backdrop, 6, 6, 40, 16, AutoLocalizeNumbers.Localize(73), BtnNewAccountBack_OnClick);
        }
        private void DestroyNewAccountPage()
        {
            _BtnNewAccountDoCreate.Unsubscribe(BtnNewAccountCreate_OnClick);
            _BtnNewAccountBack.Unsubscribe(BtnNewAccountBack_OnClick);
            ChildrenClear();

            _TxtNewAccountName = null;
            _TxtNewAccountPassword0 = null;
            _TxtNewAccountPassword1 = null;
            _BtnNewAccountDoCreate = null;
            _BtnNewAccountBack = null;
        }

        private void BtnNewAccountCreate_OnClick(AControl c)
        {
            DisableControls();

            // All three entries go to the mode unchecked; the mode decides whether they are
            // acceptable, and a false result enables the form again.
            if(_Mode.BtnCreateAccount_OnClick(_TxtNewAccountName.Text, _TxtNewAccountPassword0.Text, _TxtNewAccountPassword1.Text, true) == false)
            {
                EnableControls();
            }
        }
        private void BtnNewAccountCreate_Local_OnClick(AControl c)
        {
            DisableControls();

            if(_Mode.BtnCreateAccount_OnClick(_TxtNewAccountName.Text, _TxtNewAccountPassword0.Text, _TxtNewAccountPassword1.Text, false) == false)
            {
                EnableControls();
            }
        }

        private void BtnNewAccountBack_OnClick(AControl c)
        {
            // Going back discards whatever was typed; the title page is rebuilt from the mode's
            // account name and the saved settings.
            DestroyNewAccountPage();
            CreateTitlePage();
        }
        
        internal void ShowDateOfBirthPage()
        {
            Frame dateFrame;
            Frame backdrop = CreateBackdrop(true, new Point(320, 200), 40);
            // The date entries sit in an invisible 76-pixel-high frame in the middle of the stack
            // and are positioned absolutely inside it below.
            _ = backdrop
                .ChildAdd(new VStack(backdrop.Width, backdrop.Height, 5))

                .ChildAddStack(new StackSpacer(0, 0))

                .ChildAddStack(new Label(backdrop.Width - 10, 0,
                    Html.Build(Html.Center, Html.SpanLargeGold, AutoLocalizeNumbers.Localize(8),
                    Html.Break, Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(71)), true).SetDrawTextShadow())

                .ChildAddStack(new StackSpacer(0, 0))

                .ChildAddStack(dateFrame = new Frame(new Point(backdrop.Width - 10, 76), Color.Transparent, Color.Transparent))

                .ChildAddStack(UiCtors.CreateButton_TitleScreen(null, 0, 0, 120, 19, AutoLocalizeNumbers.Localize(72), BtnBirthConfirm_OnClick))

                .ChildAddStack(new StackSpacer(0, 0))
                ;

            // This page reuses the _BtnNewAccountBack field for its own back button, which is
            // wired to BtnBirthCancel_OnClick.
            _BtnNewAccountBack = UiCtors.CreateButton_TitleScreen(backdrop, 6, 6, 40, 16, AutoLocalizeNumbers.Localize(73), BtnBirthCancel_OnClick);

            // The offset shifts every row of the date block together; header labels sit at y 14,
            // entries at 24 and the result label at 42.
            Int32 offsetY = 0;

            // These three headers line up with the entries below them at x 96, 136 and 176.
            _ = UiCtors.CreateLabel(dateFrame, Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(6)), 96, offsetY + 24 - 10, 120, 20);
            _ = UiCtors.CreateLabel(dateFrame, Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(5)), 136, offsetY + 24 - 10, 120, 20);
            _ = UiCtors.CreateLabel(dateFrame, Html.Build(Html.SpanLargeGold, AutoLocalizeNumbers.Localize(7)), 176, offsetY + 24 - 10, 120, 20);

            // The month entry accepts up to 3 characters, so it can hold a number or a short month
            // name. Day and year are limited to 2 and 4 characters.
            _TxtDateMonth = UiCtors.CreateTextEntry(dateFrame, 96, offsetY + 34 - 10, 38, 14, "", 3);
            _TxtDateMonth.OnEdit += TxtDateMonth_OnEdit;
            _TxtDateMonth.TextDescriptive = "mm";
            _TxtDateMonth.Hue = Color.Gray;

            _TxtDateDay = UiCtors.CreateTextEntry(dateFrame, 136, offsetY + 34 - 10, 38, 14, "", 2, false, true);
            _TxtDateDay.OnEdit += TxtDateDay_OnEdit;
            _TxtDateDay.TextDescriptive = "dd";
            _TxtDateDay.Hue = Color.Gray;

            _TxtDateYear = UiCtors.CreateTextEntry(dateFrame, 176, offsetY + 34 - 10, 56, 14, "", 4, false, true);
            _TxtDateYear.OnEdit += TxtDateYear_OnEdit;
            _TxtDateYear.TextDescriptive = "yyyy";
            _TxtDateYear.Hue = Color.Gray;

            _LblDateResult = UiCtors.CreateLabel(dateFrame, Html.Build(Html.SpanDefaultEee, ""), 96, offsetY + 52 - 10, 180, 12);

            // The parsed values are reset so that a date from an earlier visit to this page cannot
            // carry over into the new entries.
            _DateValueMonth = null;
            _DateValueDay = null;
            _DateValueYear = null;
            _DateOfBirthIsValid = false;

            UserInterface.KeyboardFocusControl = _TxtDateMonth;
            // Validating once with every part null shows the placeholder text "DOB: ___ __, ____"
            // straight away.
            DoValidateDateOfBirth();
        }
        private void DestroyDateOfBirthPage()
        {
            ChildrenClear();
            _TxtDateMonth = null;
            _TxtDateDay = null;
            _TxtDateYear = null;
        }

        // ---- ---- ---- ---- ----

        private void TxtDateMonth_OnEdit(TextEntry c)
        {
            // A number is tried first, so "3" gives month 3 and "13" gives 13. The range check is
            // left to DoValidateDateOfBirth.
            if(Int32.TryParse(c.Text, out Int32 tempMonth) == true)
            {
                _DateValueMonth = tempMonth;
                DoValidateDateOfBirth();
                return;
            }

            // The lowercased typed text is compared with each stored name. A match stores the
            // index plus one, so the first name gives month 1.
            for(Int32 ii = 0; ii < _Months.Length; ii++)
            {
                if(c.Text.ToLowerInvariant() == _Months[ii].Item1)
                {
                    _DateValueMonth = _Months[ii].Item2 + 1;
                    DoValidateDateOfBirth();
                    return;
                }
            }

            // Text that is neither a number nor a known name clears the month. Validation then
            // skips the month check, and the page cannot be confirmed.
            _DateValueMonth = null;
            DoValidateDateOfBirth();
        }
        private void TxtDateDay_OnEdit(TextEntry c)
        {
            if(Int32.TryParse(c.Text, out Int32 tempDay) == true)
            {
                _DateValueDay = tempDay;
                DoValidateDateOfBirth();
                return;
            }

            _DateValueDay = null;
            DoValidateDateOfBirth();
        }
        private void TxtDateYear_OnEdit(TextEntry c)
        {
            // Two-digit years pivot on the last two digits of the current year. If those digits
            // are 30, entering "30" gives 2030 and "31" gives 1931.
            Int32 yearCurrent = DateTime.Now.Year % 100;
            if(c.Text.Length == 2 && Int32.TryParse(c.Text, out Int32 temp2) && temp2 >= 0 && temp2 <= 99)
            {
                // If is the same as, or less than, current year, then 21st Century.
                if(temp2 <= yearCurrent)
                {
                    _DateValueYear = 2000 + temp2;
                }
                // Otherwise, 20th Century.
                else
                {
                    _DateValueYear = 1900 + temp2;
                }
                
                DoValidateDateOfBirth();
                return;
            }

            // Only four-digit input in the 1000 to 9999 range is taken directly. Lengths of 1 or 3
            // fall through and clear the year.
            if(c.Text.Length == 4 && Int32.TryParse(c.Text, out Int32 tempn) && tempn >= 1000 && tempn <= 9999)
            {
                _DateValueYear = tempn;
                DoValidateDateOfBirth();
                return;
            }
            
            _DateValueYear = null;
            DoValidateDateOfBirth();
        }

        private void DoValidateDateOfBirth()
        {
            // Checks run in the order year, month, day. The first failure shows its message and
            // stops. Parts that are still null skip their check, so partial input reports errors
            // only for the fields that are filled.
            _DateOfBirthIsValid = true;

            // The year must fall between 1900 and the current year inclusive; a future year is
            // rejected.
            if(_DateValueYear != null && (_DateValueYear > DateTime.Now.Year || _DateValueYear < 1900))
            {
                _LblDateResult.Caption = Html.Build(Html.SpanDefaultEee, AutoLocalizeNumbers.Localize(77));
                _DateOfBirthIsValid = false;
                return;
            }

            if(_DateValueMonth != null && (_DateValueMonth > 12 || _DateValueMonth < 1))
            {
                _LblDateResult.Caption = Html.Build(Html.SpanDefaultEee, AutoLocalizeNumbers.Localize(78));
                _DateOfBirthIsValid = false;
                return;
            }

            // The day is checked against the real month length only when both year and month are
            // known; otherwise only the 1 to 31 range applies. For example, day 29 with month 2
            // and year 1999 fails because DaysInMonth gives 28.
            if(_DateValueDay != null && ((_DateValueYear != null && _DateValueMonth != null && _DateValueDay > DateTime.DaysInMonth(_DateValueYear.Value, _DateValueMonth.Value)) || (_DateValueDay > 31) || (_DateValueDay < 1)))
            {
                _LblDateResult.Caption = Html.Build(Html.SpanDefaultEee, AutoLocalizeNumbers.Localize(79));
                _DateOfBirthIsValid = false;
                return;
            }
            
            // The month index is shifted back to zero-based. A null month becomes -1 through
            // GetValueOrDefault, which matches no entry and shows "___". Only a name that starts
            // with a letter is capitalized, so numeric fallback names are left as they are.
            String monthText = _Months.Where(cc => cc.Item2 == _DateValueMonth.GetValueOrDefault() - 1).FirstOrDefault()?.Item1 ?? "___";
            if(Char.IsLetter(monthText[0]))
            {
                monthText = Char.ToUpperInvariant(monthText[0]) + monthText.Substring(1);
            }

            _LblDateResult.Caption = Html.Build(Html.SpanDefaultEee, String.Concat("DOB: ", monthText, " ", _DateValueDay.HasValue?_DateValueDay.Value.ToString():"__", ", ", _DateValueYear.HasValue?_DateValueYear.Value.ToString():"____"));
            // The label can show a partial date, but the page counts as valid only when all three
            // parts are present.
            _DateOfBirthIsValid = true && _DateValueMonth != null && _DateValueDay != null && _DateValueYear != null;
        }

        private void BtnBirthCancel_OnClick(AControl c)
        {
            DestroyDateOfBirthPage();
            _Mode.BtnCancelDateOfBirth_OnClick();
        }
        private void BtnBirthConfirm_OnClick(AControl c)
        {
            // Confirming an incomplete or invalid date only shows a message; the page stays as it
            // is.
            if(_DateOfBirthIsValid == false)
            {
                _ = Msgbox.Show(AutoLocalizeNumbers.Localize(9));
                return;
            }

            DisableControls();
            // The nullable parts are passed as they are; they are guaranteed non-null here because
            // _DateOfBirthIsValid requires it.
            if(_Mode.BtnDOBConfirm_OnClick(_DateValueMonth, _DateValueDay, _DateValueYear) == false)
            {
                EnableControls();
                return;
            }
        }

        

        // ---- ---- ---- ---- ----

        private void AgreementPageUpdate(Double totalSeconds, Double frameSeconds)
        {
            // The accept button turns green once the list is scrolled to its end and is grey
            // otherwise. Without a list, the null-coalescing check falls back to grey.
            if(_TextList?.Scroll.ScrollIsAtMax ?? false)
            {
                _BtnAccept.HueEdge = _BtnAccept.HueFill = Colors.RangerGreenLight;
            }
            else
            {
                _BtnAccept.HueEdge = _BtnAccept.HueFill = Colors.GreyMedium;
            }
        }

        /// <summary>
        /// Converts the data into a screen displaying said data and prompts the user to agree / disagree before continuing.
        /// </summary>
        internal void ShowAgreementPage(Byte[] file, String name, UInt32 remoteCRC32, UInt32 remoteCRC32B, Action<String, UInt32, UInt32> onAgree, Action onDisagree)
        {
            // Inits.
            _OnAgree = onAgree;
            _OnDisagree = onDisagree;
            _AgreementName = name;
            _AgreementCRC32 = remoteCRC32;
            _AgreementCRC32B = remoteCRC32B;

            // Whatever page is current is cleared. The backdrop is built without the disclaimer or
            // a container, so only the bevel is added and its null result is discarded.
            ChildrenClear();
            _ = CreateBackdrop(false);

            // The raw bytes are decoded once and kept, so that the save button can write the same
            // text later.
            _SavedAgreement = TextEncoding.GetString(file);
            _SavedAgreement = _SavedAgreement.Replace("<br/>", " <br/>");// Fix Breaks.

            // Splitting on both CR and LF while dropping empty entries keeps CRLF endings from
            // producing blank lines, and it also removes lines that were really blank.
            String[] txtLines = _SavedAgreement.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The list fills the view inside a 7-pixel margin and stops above the button row,
            // which takes the bottom 33 pixels.
            _TextList = ChildAdd(7, 7, new UiListText(Width - 14, Height - 15 - 18));
            // The list holds at most 200 entries.
            _TextList.MaxItemCount = 200;
            for(Int32 ii = 0; ii < txtLines.Length; ii++)
            {
                _TextList.AddEntry(txtLines[ii], null, Html.StyleDefault);
            }
            // The list starts at the top, so the reader has to scroll to the end before accepting
            // works.
            _TextList.Scroll.ScrollValue = 0;

            _ = UiCtors.CreateButton_Standard(this, 7, Height - 15 - 8, 80, 15, "Save a copy.", Colors.ClericBlueLight, null, BtnSave_MouseClickEvent);
            _BtnAccept = UiCtors.CreateButton_Standard(this, Width - 7 - 80, Height - 15 - 8, 80, 15, "I agree.", Colors.GreyMedium, null, BtnAgree_MouseClickEvent);
            _ = UiCtors.CreateButton_Standard(this, Width - 7 - 80 - 82, Height - 15 - 8, 80, 15, "I do not agree.", Colors.ThiefRedLight, null, BtnDisagree_MouseClickEvent);

            // The flag is set last, which starts the per-frame colour polling in Update.
            _OnAgreementPage = true;
        }
        private void BtnSave_MouseClickEvent(AControl c)
        {
            // Strip Breaks.
            String textContent = Regex.Replace(_SavedAgreement, "<.*?>", String.Empty);

            // Build File & Path.
            String tempName = String.Concat("CommunityKit-", _AgreementName.Replace(Path.DirectorySeparatorChar, '-').Replace(Path.AltDirectorySeparatorChar, '-'));
            // Both separator characters in the agreement name were replaced with '-', so the name
            // stays one path segment; for example, "rules/terms.txt" is saved as
            // "CommunityKit-rules-terms.txt" under the local path.
            String tempPath = Path.Combine(Platform.PathLocal, tempName);

            File.WriteAllText(tempPath, textContent);

            _ = Msgbox.Show(String.Concat("Saved to ", tempPath));
        }
        private void BtnDisagree_MouseClickEvent(AControl c)
        {
            // Polling stops and every control is disabled before the callback runs, so the buttons
            // cannot be pressed a second time.
            _OnAgreementPage = false;
            DisableControls();
            _OnDisagree();
        }
        private void BtnAgree_MouseClickEvent(AControl c)
        {
            // Agreeing counts only once the text has been scrolled to the end; otherwise a message
            // is shown and the page stays open.
            if(_TextList?.Scroll.ScrollIsAtMax ?? false)
            {
                _OnAgreementPage = false;
                DisableControls();
                _OnAgree(_AgreementName, _AgreementCRC32, _AgreementCRC32B);
                return;
            }
            _ = Msgbox.Show(AutoLocalizeNumbers.Localize(76));
        }

        // ---- ---- ---- ---- ----
        // News!

        internal void CreateNewsButton(NewsItem[] newsFile)
        {
            // Any existing news buttons are disposed first, so repeated calls leave at most one
            // button.
            foreach(AControl cc in Children)
            {
                if(cc is UiButtonNewsArticle)
                {
                    cc.Dispose();
                }
            }

            // Only the first news item gets a button, placed at the top-left corner of the view.
            if(newsFile != null && newsFile.Length != 0)
            {
                ChildAdd(8, 8, new UiButtonNewsArticle(newsFile[0]).SubscribeToMouseClickLMB(BtnNewsItem_OnClick));
            }
        }

        // Internals

        private void CreateNewsPage(NewsItem[] newsFile)
        {
            // An empty array produces a screen titled "Error" that offers only the back button.
            if(newsFile.Length == 0)
            {
                _ = StartNewScreen("Error", "<Login", NewsPage_BtnBack_OnClick);
                return;
            }

            NewsItem newsData = newsFile[0];
            // The rectangle returned by StartNewScreen sets the position and size of the article
            // list.
            Rectangle parentDimensions = StartNewScreen(String.Empty, "<Login", NewsPage_BtnBack_OnClick);

            UiListText textList = ChildAdd(parentDimensions.X, parentDimensions.Y, new UiListText(parentDimensions.Width, parentDimensions.Height));
            
            // The headline is written in a large span, followed by a break and an opening small
            // span; the body lines after it use black, indented text.
            _ = textList.AddEntry(Html.Build(Html.SpanLarge("000"), newsData.HeadLine, Html.SpanClose, Html.Break, Html.SpanSmall("000")));
            foreach(String textItem in newsData.Text)
            {
                _ = textList.AddEntry(textItem, null, "color: #000; text-indent: 20;");
            }

            // A trailing blank entry is added after the article lines.
            _ = textList.AddEntry(" ");

            textList.Scroll.ScrollValue = 0;
        }
        private void NewsPage_BtnBack_OnClick(AControl c)
        {
            // Going back rebuilds the title page, which adds the news button again from
            // _Mode.NewsItems.
            ChildrenClear();
            CreateTitlePage();
        }
    }
}
