/*
 * The account page (UiViewAccount), opened from the gallery with the type of the mode to go back to:
 * asks the server for the account's data and shows each answer (name, time played, access level,
 * email), with the email prompt to add or change the address, after which the data is asked anew.
 * Back loads a new mode of the type given.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Packets.Account;

namespace BELRIRA.Legacy.Bus.API
{
    class ModeAccount : AMode
    {
        readonly Type _ReturnMode;
        UiViewAccount _View;

        internal ModeAccount(Type returnMode)
        {
            _ReturnMode = returnMode;
        }

        protected override void OnInitialize()
        {
            EventSink.AccountDataReceived
                += EventSink_AccountDataReceived;

            RequestAccountData();
        }

        protected override void OnDispose()
        {
            EventSink.AccountDataReceived
                -= EventSink_AccountDataReceived;
        }

        protected override void OnLoadView()
        {
            _View = CoreBusServices.Get<UserInterface>(true).
                ChildAdd(new UiViewAccount(this));
        }

        protected override void OnUnloadView()
        {
            _View?.Dispose();
        }

        internal LegacyFeatures Features
        {
            get { return CoreBusServices.Get<LegacyFeatures>(true); }
        }

        internal void BtnBack_OnClick()
        {
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(Reflections.Create<AMode>(_ReturnMode));
        }

        internal void BtnEmail_OnClick()
        {
            UiWindowEmailPrompt.Show(didSignUp => RequestAccountData());
        }

        void RequestAccountData()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgAccountDataRequest());
        }

        void EventSink_AccountDataReceived(SmsgAccountDataResponse p)
        {
            _View?.ShowAccountData(p);
        }
    }
}
