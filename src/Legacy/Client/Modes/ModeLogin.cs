/*
 * Runs the client's login screen: it takes credentials from the login view, checks them locally,
 * then walks a server handshake driven entirely by EventSink callbacks. Each handler sends the
 * next packet: a successful connection sends the build ID, an accepted version leads to an
 * encryption request, and an acknowledged encryption sends the login packet. The account name,
 * password, create-account flag, remote flag and date of birth are kept in fields between the
 * button handlers and these later callbacks. Any failure shows a message and re-enables the view's
 * controls, while success hands off to the game-selection and gallery modes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Core.Constants;
using IO = System.IO;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Network;
using BELRIRA.Packets.Login;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Systems.News;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Server.Accounting;

namespace BELRIRA.Legacy.Client.Modes
{
    class ModeLogin : AMode
    {
        #region Game features

        /// <summary>
        /// Chooses between the fixed build ID and the running build ID when the version packet is
        /// sent in EventSink_ConnectionSuccess.
        /// </summary>
        internal bool UseDebugBuildID
        {
            get
            {
                return Platform.IsDebugBuild;
            }
        }

        #endregion

        /// <summary>
        /// Set asynchronously by OnNewsRetrieved, so it stays null until the news request
        /// completes.
        /// </summary>
        internal NewsItem[] NewsItems;
        UiViewLogin _View;

        /// <summary>
        /// Filled by the login or create-account buttons and read later by
        /// EventSink_EncryptionAcknowledged to build the login packet.
        /// </summary>
        string _AccountName, _Password;
        bool _CreateNewAccount;
        bool _ConnectRemote;
        /// <summary>
        /// Only set by BtnDOBConfirm_OnClick; a plain login sends whatever value was last stored,
        /// which is default(DateTime) if none was.
        /// </summary>
        DateTime _DateOfBirth;

        internal string AccountName
        {
            get { return _AccountName; }
        }

        /// <summary>
        /// Handlers are attached here rather than in OnInitialize, and OnDispose detaches each one;
        /// a mode that is never disposed would keep receiving network events.
        /// </summary>
        public ModeLogin()
        {
            EventSink.ConnectionSuccess
                += EventSink_ConnectionSuccess;
            EventSink.ConnectionFailure
                += EventSink_ConnectionFailure;
            EventSink.ConnectionVersionAcknowledged
                += EventSink_VersionAcknowledged;
            EventSink.ConnectionEncryptionAcknowledged
                += EventSink_EncryptionAcknowledged;
            EventSink.LoginAcknowledged
                += EventSink_LoginAcknowledged;
            EventSink.AgreementRequirement
                += EventSink_AgreementRequirement;
            EventSink.SelectGameAllowed
                 += EventSink_SelectGameAllowed;
            EventSink.SelectGameAcknowledged
                 += EventSink_SelectGameAcknowledged;
            EventSink.Disconnect
                += EventSink_OnDisconnect;
        }

        protected override void OnInitialize()
        {
            // Show initialize message.
            Tracer.Debug("ModeLogin Initializing...");

            // Registers the digit and tilde key mappings before any text entry in the view can use
            // them.
            AddEomoticonsToKeyMap();

            // Request news.
            NewsItem.RequestNews(OnNewsRetrieved);

            // Start music.
            AudioService audio = CoreBusServices.Get<AudioService>(true);

            // Stops any audio still loaded from the previous mode. The theme is then started on a
            // background task after a 250 ms sleep, so OnInitialize does not wait for it.
            audio.UnloadAll();
            Task.Factory.StartNew(() => {
                Thread.Sleep(250);
                CoreBusServices.Get<AudioService>(true).PlayMusicExact("Audio\\Legacy\\128-Theme.mp3", true);
            });

            // Set pointer to standard.
            IPointerController pointer;

            // A pointer controller is created and registered only if none exists yet; the line
            // after this block fetches whichever one is registered, new or existing.
            if (!CoreBusServices.ServiceExists<IPointerController>()) {
                pointer = new UiPointerController();
                CoreBusServices.Register<IPointerController>(pointer, true);
            }

            pointer = CoreBusServices.Get<IPointerController>(true);
            pointer.SetPointerType(EPointerType.Standard);

            // Get account name
            if (!String.IsNullOrEmpty(Settings.AccountName))
                _AccountName = Settings.AccountName;
        }

        /// <summary>
        /// Each call maps one key to three characters; for example D2 yields '2', '@' or '²'.
        /// </summary>
        void AddEomoticonsToKeyMap()
        {
            KeyCodeToChar.Register(Keys.D0, '0', ')', '°');
            KeyCodeToChar.Register(Keys.D1, '1', '!', '±');
            KeyCodeToChar.Register(Keys.D2, '2', '@', '²');
            KeyCodeToChar.Register(Keys.D3, '3', '#', '³');
            KeyCodeToChar.Register(Keys.D4, '4', '$', '´');
            KeyCodeToChar.Register(Keys.D5, '5', '%', 'µ');
            KeyCodeToChar.Register(Keys.D6, '6', '^', '¶');
            KeyCodeToChar.Register(Keys.D7, '7', '&', '·');
            KeyCodeToChar.Register(Keys.D8, '8', '*', '¸');
            KeyCodeToChar.Register(Keys.D9, '9', '(', '¹');
            KeyCodeToChar.Register(Keys.OemTilde, '`', '~', 'º');
        }

        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {

        }

        #region ViewSupport

        /// <summary>
        /// The view receives this mode so its buttons can call the internal handlers below.
        /// </summary>
        protected override void OnLoadView()
        {
            // Create GUI.
            _View = CoreBusServices.Get<UserInterface>(true).
                ChildAdd(new UiViewLogin(this));
        }

        protected override void OnUnloadView()
        {
            // Clear.
            _View?.Dispose();
        }
        #endregion

        /// <summary>
        /// Detaches every handler added in the constructor, then keeps the last entered account
        /// name for the next session unless it is empty.
        /// </summary>
        protected override void OnDispose()
        {
            EventSink.ConnectionSuccess
                -= EventSink_ConnectionSuccess;
            EventSink.ConnectionFailure
                -= EventSink_ConnectionFailure;
            EventSink.ConnectionVersionAcknowledged
                -= EventSink_VersionAcknowledged;
            EventSink.ConnectionEncryptionAcknowledged
                -= EventSink_EncryptionAcknowledged;
            EventSink.LoginAcknowledged
                -= EventSink_LoginAcknowledged;
            EventSink.AgreementRequirement
                -= EventSink_AgreementRequirement;
            EventSink.SelectGameAllowed
                -= EventSink_SelectGameAllowed;
            EventSink.SelectGameAcknowledged
                -= EventSink_SelectGameAcknowledged;
            EventSink.Disconnect
                -= EventSink_OnDisconnect;

            // Save account name
            if (!String.IsNullOrEmpty(_AccountName))
                Settings.AccountName = _AccountName;
        }

        #region Async handlers

        /// <summary>
        /// If the view is not loaded yet, the items are still stored in NewsItems.
        /// </summary>
        void OnNewsRetrieved(NewsItem[] newsItems)
        {
            NewsItems = newsItems;
            _View?.CreateNewsButton(NewsItems);
        }

        #endregion

        #region GUI Event Sink

        /// <summary>
        /// Turning saving off also clears any stored password, because the saved value becomes null
        /// whenever the flag is false.
        /// </summary>
        internal void SavePassword(bool value, string text)
        {
            Settings.SavePassword = value;
            Settings.SavedPassword = Settings.SavePassword ? text : null;
        }

        internal void BtnQuit_OnClick()
        {
            CoreBusServices.Get<CoreKernel>(true).Exit();
        }

        internal void BtnCreateAccountPage_OnClick()
        {
            _View.ShowNewAccountPage(String.Empty, String.Empty);
        }

        internal void BtnCancelDateOfBirth_OnClick()
        {
            // Returns from the date-of-birth page to the account page with the name and password
            // already entered.
            _View.ShowNewAccountPage(_AccountName, _Password);
        }

        /// <summary>
        /// Returns false when local checks fail. True only means a connection attempt has started;
        /// the login result arrives later through EventSink_LoginAcknowledged.
        /// </summary>
        internal bool BtnLogIn_OnClick(string username, string password, bool remote = true)
        {
            if (!AccountSanity.CheckUsername(username)) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(11));
                return false;
            }

            if (!AccountSanity.CheckPassword(password, false)) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(12));
                return false;
            }

            _AccountName = username;
            _Password = password;

            // Clearing the flag matters because a create-account attempt that was abandoned
            // earlier would otherwise be sent as a creation.
            _CreateNewAccount = false;
            _ConnectRemote = remote;

            // Connect to server.
            Connect();

            return true;
        }

        /// <summary>
        /// Validates and stores the details but does not connect yet; connecting waits for
        /// BtnDOBConfirm_OnClick after the date-of-birth page.
        /// </summary>
        internal bool BtnCreateAccount_OnClick(string username, string password0, string password1, bool remote = true)
        {
            if (!AccountSanity.CheckUsername(username)) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(13));
                return false;
            }

            // Passing true applies the create-account form of the password check, unlike the login
            // check.
            if (!AccountSanity.CheckPassword(password0, true)) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(14));
                return false;
            }

            if (password0 != password1) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(15));
                return false;
            }

            _AccountName = username;
            _Password = password0;

            _CreateNewAccount = true;
            _ConnectRemote = remote;

            _View.ShowDateOfBirthPage();

            return true;
        }

        /// <summary>
        /// Missing parts are replaced by 0 for the check. The .Value reads below run only after
        /// CheckDateOfBirth has accepted the date.
        /// </summary>
        internal bool BtnDOBConfirm_OnClick(
            int? month, int? day, int? year)
        {
            if (!AccountSanity.CheckDateOfBirth(
                month ?? default, day ?? default, year ?? default)) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(9));
                return false;
            }

            _DateOfBirth = new DateTime(
                year.Value, month.Value, day.Value);


            // The age is checked locally before connecting; the server can still refuse with
            // TooYoung, which shows the same message.
            if (AccountSanity.CheckAge(_DateOfBirth) < 13) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(10));
                return false;
            }

            // Form OK, connect and send connection.
            Connect();

            return true;
        }
        #endregion

        /// <summary>
        /// The address and port come from the fields set by the button handlers. The socket connect
        /// runs on a task so the calling button handler returns at once.
        /// </summary>
        void Connect()
        {
            // Setup server IP and port.
            string ip = (_ConnectRemote
                ? Settings.ServerIP
                : "127.0.0.1");
            int port = (_ConnectRemote && Platform.IsDevelopmentServerBuild
                ? 46254 : 46244);

            // Connect to server.
            Task.Factory.StartNew(() => {
                ClientPacketHandlers client = CoreBusServices.
                    Get<ClientPacketHandlers>(true);

                client.Connect(ip, port);
            });
        }

        #region Event sink

        /// <summary>
        /// Called by the agreement page when the user accepts; it echoes the file name and both
        /// checksums back to the server.
        /// </summary>
        void Agreement_Agree(string name, uint crc32, uint crc32b)
        {
            ClientPacketHandlers client = CoreBusServices.
                Get<ClientPacketHandlers>(true);

            client?.Send(new CmsgAgreementAck(
                name, crc32, crc32b));
        }

        /// <summary>
        /// Declining disconnects and switches the game kernel to its play mode before showing the
        /// message.
        /// </summary>
        void Agreement_Disagree()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true)?.
                Disconnect(DisconnectReason.ClientDisconnectOK);
            CoreBusServices.Get<GameKernel>(true).
                LoadModePlay();

            // Show message.
            Msgbox.Show((string)AutoLocalizeNumbers.Localize(16));
        }

        /// <summary>
        /// Fires for any disconnect, planned or not, so the form becomes usable again whatever the
        /// reason.
        /// </summary>
        void EventSink_OnDisconnect(bool isPlannedDisconnect, DisconnectReason reason)
        {
            _View.EnableControls();
        }

        void EventSink_ConnectionSuccess()
        {
            Tracer.Debug("Connection success.");

            ClientPacketHandlers client =
                CoreBusServices.
                Get<ClientPacketHandlers>(true);

            // Without a packet handler the handshake cannot continue, so this is handled like a
            // failed connection.
            if (client == null) {
                EventSink_ConnectionFailure();
                return;
            }

            // Debug builds send the fixed ID instead of their own build ID.
            long buildID = (UseDebugBuildID
                ? 315889690729661440L
                : Platform.BuildIDRunning);

            // Send client version.
            Tracer.Debug($"Version send: {buildID}.");
            client.Send(new CmsgVersion(buildID));
        }

        void EventSink_VersionAcknowledged(
            bool versionIsAcceptable)
        {
            Tracer.Debug("Version acknowledged.");

            ClientPacketHandlers client =
                CoreBusServices.
                Get<ClientPacketHandlers>(true);

            // A rejected version and a missing client both take the bad-version path, which also
            // disconnects.
            if (!versionIsAcceptable || client == null) {
                Tracer.Debug("Version fail: acceptable=" + (versionIsAcceptable ? "true" : "false") +
                    ", client=" + (client != null ? "running" : "null") + ".");
                EventSink_BadVersion();
                return;
            }

            // Key generation runs on a task, and the request is only sent after it finishes so
            // that client.Encryption already holds the generated keys.
            Task.Factory.StartNew(() => {
                // Generate encryption.
                client.GenerateEncryptionClient();

                // Send client encryption request.
                client.Send(new CmsgEncryptionRequest(
                    client.Encryption));
            });
        }

        void EventSink_EncryptionAcknowledged(
            IReader reader)
        {
            Tracer.Debug("Encryption acknowledged");

            ClientPacketHandlers client = CoreBusServices.
                Get<ClientPacketHandlers>(true);

            // If the server's key cannot be read, the login packet is never sent.
            if (client == null ||
                !client.Encryption.ReadSymmetricKey(reader)) {
                EventSink_ConnectionFailure();
                return;
            }

            // Good encryption response.
            // Login.
            ushort width = (ushort)CoreBusServices.
                    Get<CoreKernel>(true).GraphicsDevice.
                    DisplayMode.Width;
            ushort height = (ushort)CoreBusServices.
                    Get<CoreKernel>(true).GraphicsDevice.
                    DisplayMode.Height;
            float hiDpi = Platform.HiDPIScale;

            // The credentials, the create flag and the date of birth all come from fields stored
            // earlier by the button handlers.
            client.Send(new CmsgLogin(
                client.Encryption, _AccountName,
                _Password, width, height, hiDpi,
                _CreateNewAccount, _DateOfBirth));

            // Enable compression if desired.
            if (LegacyConfig.UseCompression)
                client.IsDecompressionEnabled = true;
        }

        void EventSink_BadVersion()
        {
            Msgbox.Show((string)AutoLocalizeNumbers.Localize(81));

            CoreBusServices.Get<ClientPacketHandlers>(true).
                Disconnect(DisconnectReason.ConnectionBroken);

            _View.EnableControls();
        }

        void EventSink_ConnectionFailure()
        {
            Msgbox.Show((string)AutoLocalizeNumbers.Localize(82));

            CoreBusServices.Get<ClientPacketHandlers>(true).
                Disconnect(DisconnectReason.ConnectionBroken);

            _View.EnableControls();
        }

        /// <summary>
        /// On Success the features object is registered for later UI state and stack traces are
        /// sent; the mode switch itself happens in the SelectGame handlers.
        /// </summary>
        void EventSink_LoginAcknowledged(
            ELoginAttemptResponseCodes responseCode, LegacyFeatures features)
        {
            switch (responseCode) {
                case ELoginAttemptResponseCodes.Success:
                    // Register game features to manage UI state.
                    CoreBusServices.Register(features, true);
                    CoreBusServices.Get<ClientPacketHandlers>(true)?.SendStackTraces();
                    break;

                // Every code other than Success disconnects silently. Codes not listed in the
                // inner switch show no message but still re-enable the controls.
                default:
                    CoreBusServices.Get<ClientPacketHandlers>(true)?.
                        Disconnect(DisconnectReason.ClientDisconnectSilent);

                    // Error message.
                    switch (responseCode) {
                        case ELoginAttemptResponseCodes.Unhandled:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(83));
                            break;
                        // The message for an invalid response depends on whether this attempt was
                        // creating an account or logging in.
                        case ELoginAttemptResponseCodes.Invalid:
                            Msgbox.Show((!_CreateNewAccount
                                ? (string)AutoLocalizeNumbers.Localize(85) :
                                    (string)AutoLocalizeNumbers.Localize(84)));
                            break;
                        case ELoginAttemptResponseCodes.InUse:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(86));
                            break;
                        case ELoginAttemptResponseCodes.Blocked:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(87));
                            break;
                        case ELoginAttemptResponseCodes.BadProtocol:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(88));
                            break;
                        case ELoginAttemptResponseCodes.AccountLimit:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(89));
                            break;
                        case ELoginAttemptResponseCodes.Lockdown:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(80));
                            break;
                        case ELoginAttemptResponseCodes.TooYoung:
                            Msgbox.Show((string)AutoLocalizeNumbers.Localize(10));
                            break;
                    }

                    _View.EnableControls();
                    break;
            }
        }

        /// <summary>
        /// The agreement is read from the local LPK file system, and both checksums must match the
        /// server's values before it is shown.
        /// </summary>
        void EventSink_AgreementRequirement(string name, uint remoteCRC32, uint remoteCRC32B)
        {
            byte[] bytes = CoreBusServices.
                Get<LPKFileSystem>(true).GetFileBytes(name);
            uint crc32 = CRC32.ComputeChecksum(bytes),
                    crc32b = CRC32.ComputeChecksumReverse(bytes);

            if (bytes == null || crc32 != remoteCRC32 ||
                crc32b != remoteCRC32B) {
                Msgbox.Show((string)AutoLocalizeNumbers.Localize(90));

                _View.EnableControls();

                CoreBusServices.Get<ClientPacketHandlers>(true)?.
                    Disconnect(DisconnectReason.ClientDisconnectOK);

                return;
            }

            // The callbacks passed here decide what happens next: agreeing sends an
            // acknowledgement and disagreeing disconnects.
            _View.ShowAgreementPage(bytes, name,
                remoteCRC32, remoteCRC32B, Agreement_Agree,
                Agreement_Disagree);
        }

        /// <summary>
        /// Leaving login loads a new mode; ModeLogin's handlers are only detached once OnDispose
        /// runs.
        /// </summary>
        void EventSink_SelectGameAllowed()
        {
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(new ModeSelectGame());
        }

        /// <summary>
        /// Asset providers for the chosen game are loaded before the gallery mode is created, so
        /// that mode can use them.
        /// </summary>
        void EventSink_SelectGameAcknowledged(ushort gameID)
        {
            CoreBusServices.Get<GameKernel>(true)
                 .LoadAssetProviders(gameID);
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(new ModeGallery(255));
        }
        #endregion
    }
}
