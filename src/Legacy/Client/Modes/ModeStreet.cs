/*
 * Shows the street screen for the current game and turns a chosen place into a location change.
 * The view type depends on GameSafe.GameID: 1 and 2 each have their own view, and any other ID
 * throws during initialization. Dungeon choices first play a fade to black and send the change
 * from the fader's callback; keep, tavern and exit are sent at once, and any other place
 * disconnects. A LogoutToGallery event loads the gallery mode, and OnDispose detaches that handler
 * and disposes the fader and view.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Client.Modes.Tavern;
using BELRIRA.Legacy.Systems;
using BELRIRA.Packets;
using BELRIRA.Packets.Login;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Client.Modes
{
    class ModeStreet : AMode
    {
        UiViewStreetYs _View;
        Fader _Fader;

        protected sealed override void  OnInitialize()
        {
            // Register event sink.
            EventSink.LogoutToGallery
                += EventSink_LogoutToGallery;

            // Create UI.
            switch (GameSafe.GameID)
            {
                case 1:
                    _View = CoreBusServices.Get<UserInterface>(true).
                        ChildAdd(new UiViewStreetYs(OnSelectPlace));
                    break;

                case 2:
                    _View = CoreBusServices.Get<UserInterface>(true).
                        ChildAdd(new UiViewStreetTw(OnSelectPlace));
                    break;

                default:
                    throw new Exception($"No {nameof(ModeStreet)} support for gameID == {GameSafe.GameID}.");
            }

            // Play music.
            CoreBusServices.Get<AudioService>(true).
                PlayMusicGame("128-Theme.mp3", false);
        }

        protected sealed override void  OnDispose()
        {
            EventSink.LogoutToGallery
                -= EventSink_LogoutToGallery;

            _Fader?.Dispose();

            // Dispose of UI elements.
            _View?.Dispose();
        }

        protected sealed override void  OnUpdate(double totalSeconds, double frameSeconds)
        {
        }

        #region Event Sinks

        void EventSink_LogoutToGallery()
        {
            CoreBusServices.Get<CoreKernel>(true).
                LoadMode(new ModeGallery(255));
        }
        #endregion

        #region VP

        /// <summary>
        /// Only the five listed places are valid here; any other value ends the connection cleanly.
        /// </summary>
        void OnSelectPlace(EGameMode place)
        {
            switch (place) {
                // local dungeons
                case EGameMode.InDungeon:
                case EGameMode.InDungeonLower_ClientOnly:
                    FadeToPlace(place);
                    break;

                // server defined
                case EGameMode.InKeep:
                case EGameMode.InTavern:
                case EGameMode.ExitSign:
                    SendChangeLocation(place);
                    break;

                // unexpected
                default:
                    CoreBusServices.Get<ClientPacketHandlers>(true).
                        Disconnect(DisconnectReason.ClientDisconnectOK);
                    break;
            }
        }

        /// <summary>
        /// Static and mutable, so changing either value affects every later fade from any street
        /// instance.
        /// </summary>
        internal static float TimeFade = 0.75f, TimeHold = 1.75f;

        /// <summary>
        /// The change-location packet is only sent when the fader invokes the callback, so there is
        /// a delay before the request goes out.
        /// </summary>
        void FadeToPlace(EGameMode place)
        {
            _Fader = Fader.CreateFadeToBlack(() =>
                SendChangeLocation(place), TimeFade, TimeHold,
                    Html.Build(Html.SpanLargeFff, AutoLocalizeNumbers.Localize(205)));
        }

        void SendChangeLocation(EGameMode place)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(new CmsgChangeLocation(place));
        }
        #endregion
    }
}
