/*
 * The character gallery of the chosen game (UiViewGallery): asks the server for the gallery list on
 * start and shows each list that comes (the slot count, the names reserved for empty slots, the
 * characters). Play enters the world with the slot's character (the server's choose ack, which
 * ClientState turns into the street); Create on an empty slot opens the character creation for it,
 * on a character it asks, then asks the server to delete it: a refused delete comes back with its
 * reason, a done one with the list anew. Log out drops the connection (GameKernel then opens the
 * login), Switch game returns to the choice of game. The gallery slot given is the page shown first
 * (255: the first page).
 */
using BELRIRA.Core;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client.Modes.CharEdit;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities;
using BELRIRA.Packets.Gallery;

namespace BELRIRA.Legacy.Client.Modes
{
    class ModeGallery : AMode
    {
        readonly int _GallerySlot;
        UiViewGallery _View;

        int _GameID;
        string[] _Names;
        GenericPlayer[] _Players;

        /// <summary>
        /// A gallery opened from a mode type alone (the account page going back) starts on the first page.
        /// </summary>
        internal ModeGallery()
            : this(255)
        {
        }

        internal ModeGallery(int gallerySlot)
        {
            _GallerySlot = gallerySlot;
        }

        protected override void OnInitialize()
        {
            EventSink.GalleryListReceived
                += EventSink_GalleryListReceived;
            EventSink.GalleryDeleteCharacterAck
                += EventSink_GalleryDeleteCharacterAck;

            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgGalleryList());
        }

        protected override void OnDispose()
        {
            EventSink.GalleryListReceived
                -= EventSink_GalleryListReceived;
            EventSink.GalleryDeleteCharacterAck
                -= EventSink_GalleryDeleteCharacterAck;
        }

        protected override void OnLoadView()
        {
            _View = CoreBusServices.Get<UserInterface>(true).
                ChildAdd(new UiViewGallery(_GallerySlot, ClickPlay, ClickCreate, ClickLogOut, ClickSwitchGame));
        }

        protected override void OnUnloadView()
        {
            _View?.Dispose();
        }

        #region Event sink

        void EventSink_GalleryListReceived(SmsgGalleryListAck p)
        {
            _GameID = p.GameID;
            _Names = p.Names;
            _Players = p.Players;

            _View?.UpdateGalleryControls(p.SlotCount, p.Names, p.Players);
            EnableControls();
        }

        void EventSink_GalleryDeleteCharacterAck(DeleteCharFailReason reason)
        {
            EnableControls();

            switch (reason) {
                case DeleteCharFailReason.OnlyGuildLeader:
                    Msgbox.Show(AutoLocalizeNumbers.Localize(LocIdx.GuildMsg_OnlyGuildLeader));
                    break;
                default:
                    Msgbox.Show("That character does not exist.");
                    break;
            }
        }

        #endregion

        #region View callbacks

        void ClickPlay(int slot)
        {
            GenericPlayer player = _Players?[slot];
            if (player == null)
                return;

            DisableControls();
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgGalleryChoose(player.Serial));
        }

        void ClickCreate(int slot)
        {
            if (_Players == null)
                return;

            GenericPlayer player = _Players[slot];
            if (player == null) {
                CoreBusServices.Get<CoreKernel>(true).
                    LoadMode(new ModeCreateChar(_GameID, slot, _Names[slot]));
                return;
            }

            Msgbox.Show("Delete " + player.Name + " for good?",
                new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.OK), box => DeleteCharacter(player)),
                new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.Cancel)));
        }

        void DeleteCharacter(GenericPlayer player)
        {
            DisableControls();
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgGalleryDelete(player.Serial));
        }

        void ClickLogOut()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true)?.
                Disconnect(DisconnectReason.ClientDisconnectOK);
        }

        void ClickSwitchGame()
        {
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(new ModeSelectGame());
        }

        #endregion
    }
}
