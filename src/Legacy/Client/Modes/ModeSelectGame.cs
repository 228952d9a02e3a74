/*
 * The choice of game after login (the server's SmsgSelectGameAllowed): the games the account's
 * LegacyFeatures enable (Yserbius, game 1; Twinion, game 2), and the DevKit for developer access.
 * A choice sends CmsgSelectGame; the server's ack loads the asset providers of that game and opens
 * the gallery. (With one game the server skips the choice and acks it at login, which ModeLogin
 * follows.) A game the server refuses brings its SelectGameAllowed again, which gives the choice
 * back.
 */
using BELRIRA.Core;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.DevKit;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Packets.Login;

namespace BELRIRA.Legacy.Client.Modes
{
    class ModeSelectGame : AMode
    {
        UiViewSelectGame _View;

        internal LegacyFeatures Features
        {
            get { return CoreBusServices.Get<LegacyFeatures>(true) ?? new LegacyFeatures(0); }
        }

        internal bool AllowsYserbius
        {
            get { return Features.HasYserbius; }
        }

        internal bool AllowsTwinion
        {
            get { return Features.HasTwinion; }
        }

        internal bool AllowsDevKit
        {
            get { return Features.AccessLevel >= EAccessLevel.Developer; }
        }

        protected override void OnInitialize()
        {
            EventSink.SelectGameAllowed
                += EventSink_SelectGameAllowed;
            EventSink.SelectGameAcknowledged
                += EventSink_SelectGameAcknowledged;
        }

        protected override void OnDispose()
        {
            EventSink.SelectGameAllowed
                -= EventSink_SelectGameAllowed;
            EventSink.SelectGameAcknowledged
                -= EventSink_SelectGameAcknowledged;
        }

        protected override void OnLoadView()
        {
            _View = CoreBusServices.Get<UserInterface>(true).
                ChildAdd(new UiViewSelectGame(this));
        }

        protected override void OnUnloadView()
        {
            _View?.Dispose();
        }

        internal void SelectGame(int gameID)
        {
            DisableControls();
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgSelectGame(gameID));
        }

        internal void SelectDevKit()
        {
            if (AllowsDevKit)
                CoreBusServices.Get<CoreKernel>(true).
                    LoadMode(new ModeDevKit());
        }

        void EventSink_SelectGameAllowed()
        {
            EnableControls();
        }

        void EventSink_SelectGameAcknowledged(ushort gameID)
        {
            CoreBusServices.Get<GameKernel>(true)
                 .LoadAssetProviders(gameID);
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(new ModeGallery(255));
        }
    }
}
