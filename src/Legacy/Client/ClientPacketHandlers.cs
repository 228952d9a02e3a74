/*
 * Client-side network endpoint that binds numeric server packet ids to handler methods and turns
 * each incoming packet into an EventSink event or a local state change. Initialize pairs each
 * packet type with its id through Register, which hands this instance to the base NetworkClient
 * registration. Most handlers only forward packet fields. A few do more: login and feature packets
 * build LegacyFeatures, a kick disconnects and shows a message box, and choosing a character
 * creates the ClientState and ClientAfkHandler services, which logout and Disconnect dispose. A
 * dungeon map packet switches the kernel into ModeDungeon first.
 */
using System;
using System.IO;
using BELRIRA.Assets;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Packets;
using BELRIRA.Packets.Account;
using BELRIRA.Packets.Admin;
using BELRIRA.Packets.Dungeon;
using BELRIRA.Packets.Dungeon.Battle;
using BELRIRA.Packets.Dungeon.Party;
using BELRIRA.Packets.Entities;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using BELRIRA.Packets.Tavern;
using BELRIRA.Core;

namespace BELRIRA.Legacy.Client
{
    internal sealed class ClientPacketHandlers : NetworkClient
    {
        /// <summary>
        /// Set only through SetEmailPrompts, which the select-game-allowed handler calls; it stays
        /// false until that packet arrives.
        /// </summary>
        internal bool PromptForEmail { get; private set; }
        internal bool ShowNewsletterSignup { get; private set; }
        /// <summary>
        /// Last value the server reported in SmsgPing; it is not measured locally and stays 0 until
        /// the first such packet.
        /// </summary>
        internal int Ping { get; private set; }

        /// <summary>
        /// The subscription lets this instance send a quit notice before any disconnect; the
        /// finalizer removes it.
        /// </summary>
        internal ClientPacketHandlers()
        {
            EventSink.BeforeDisconnect += EventSink_BeforeDisconnect;
        }

        ~ClientPacketHandlers()
        {
            EventSink.BeforeDisconnect -= EventSink_BeforeDisconnect;
        }

        /// <summary>
        /// Event: Invoked prior to Disconnection. We subscribe to this so we can inform the server we are quitting.
        /// </summary>
        private void EventSink_BeforeDisconnect()
        {
            // Skips the notice when no connection is open, so a disconnect before connecting sends
            // nothing.
            if (IsConnected == true)
            {
                Send(new CmsgDisconnect(true));
            }
        }

        /// <summary>
        /// The handlers below are reached only after this runs. Each id is the wire number the
        /// server sends for that packet type. The ids are not in order (97 sits among the 30s, 101
        /// before 99), so look up an id by value, not by position, when adding one.
        /// </summary>
        internal void Initialize()
        {
            Register<SmsgVersionAck>(1, ReceiveVersionAck);
            Register<SmsgEncryptionAck>(3, ReceiveEncryptionAck);
            Register<SmsgLoginAck>(5, ReceiveSmsgLoginAck);
            Register<SmsgHeartbeat>(6, ReceiveSmsgHeartbeat);
            Register<SmsgPing>(8, ReceiveSmsgPing);
            Register<SmsgKick>(11, ReceiveSmsgKick);
            Register<SmsgAgreementReq>(12, ReceiveAgreementRequirement);
            Register<SmsgSelectGameAllowed>(16, ReceiveSelectGameAllowed);
            Register<SmsgSelectGameAck>(18, ReceiveSelectGameAck);
            Register<SmsgLogoutToGalleryAck>(19, ReceiveLogoutToGalleryAck);
            Register<SmsgFeaturesEnabled>(20, ReceiveFeaturesEnabled);
            Register<SmsgAchievementUpdate>(23, ReceiveAchievementUpdate);
            Register<SmsgAccountNote>(25, ReceiveAccountNote);
            Register<SmsgAccountDataResponse>(27, ReceiveAccountDataResponse);
            Register<SmsgSpeedRunData>(31, ReceiveSpeedRunDataResponse);
            Register<SmsgMessage>(33, ReceiveSmsgMessage);
            Register<SmsgMessageLocalized>(35, ReceiveSmsgMessageLocalized);
            Register<SmsgUpdateEntities>(97, ReceiveUpdateEntities);
            Register<SmsgPlaySound>(36, ReceiveSmsgPlaySound);
            Register<SmsgShowContextMenu>(38, ReceiveContextMenu);
            Register<SmsgShowPromptString>(40, ReceivePromptString);

            //character gallery
            Register<SmsgGalleryListAck>(65, ReceiveGalleryListAck);
            Register<SmsgGalleryDeleteCharacterAck>(67, ReceiveDeleteCharacterAck);
            Register<SmsgGalleryCreateCharacterAck>(69, ReceiveCreateCharacterAck);
            Register<SmsgGalleryChooseCharAck>(71, ReceiveChooseCharAck);

            //items
            Register<SmsgItemPickupAck>(101, ReceiveItemPickupAck);
            Register<SmsgItemDropAck>(99, ReceiveItemDropAck);
            Register<SmsgItemContentsAck>(103, ReceiveItemContentsAck);
            Register<SmsgEntityContentsChanged>(104, ReceiveContentsChanged);

            //social
            Register<SmsgSocialAllSerials>(150, ReceiveSocialAllSerials);
            Register<SmsgTavernBoardMessage>(145, ReceiveTavernBoardMessage);
            Register<SmsgTavernRecordsMessage>(152, ReceiveTavernRecordMessage);
            Register<SmsgGuildMessage>(147, ReceiveGuildMessage);
            Register<SmsgGuildInvitation>(148, ReceiveGuildInvitation);

            //commerce
            Register<SmsgKeepEnter>(128, ReceiveKeepEnter);
            Register<SmsgVendorContainer>(135, ReceiveVendorSellingAck);
            Register<SmsgItemBuyAck>(131, ReceiveBuyItemAck);
            Register<SmsgItemSellAck>(133, ReceiveSellItemAck);

            //dungeons
            Register<SmsgDungeonMap>(256, ReceiveDungeonMap);
            Register<SmsgDungeonMove>(257, ReceiveDungeonMove);
            Register<SmsgDungeonMoveDeny>(260, ReceiveDungeonMoveDeny);
            Register<SmsgDungeonRemoveEntity>(261, ReceiveDungeonRemoveEntity);
            Register<SmsgDungeonExit>(273, ReceiveDungeonExit);
            Register<SmsgDungeonDeath>(274, ReceiveDungeonDeath);
            Register<SmsgDungeonShowSecrets>(272, ReceiveDungeonShowSecrets);
            Register<SmsgDungeonPortrait>(276, ReceiveDungeonPortrait);
            Register<SmsgDungeonMapDiff>(270, ReceiveDungeonMapDiff);
            Register<SmsgDungeonExploreFloatingText>(271, ReceiveDungeonExploreFloatingText);
            Register<SmsgChallengeRequest>(278, ReceiveDungeonChallenge);
            Register<SmsgDungeonAutomapUpdate>(280, ReceiveDungeonAutomapUpdate);
            Register<SmsgDungeonShowLoot>(282, ReceiveDungeonShowLoot);
            Register<SmsgDungeonAutomapDataRequest>(283, ReceiveDungeonAutomapDataRequest);
            Register<SmsgDungeonAutomapData>(285, ReceiveDungeonAutomapData);

            //party combat
            Register<SmsgPartyRequest>(321, ReceivePartyRequest);
            Register<SmsgPartyUpdate>(323, ReceivePartyUpdate);
            Register<SmsgBattleState>(384, ReceiveBattleState);
            Register<SmsgBattlePartyReady>(386, ReceiveBattlePartyReady);
            Register<SmsgBattleRound>(388, ReceiveBattleRound);
            Register<SmsgBattleEnd>(390, ReceiveBattleEnd);
        }

        /// <summary>
        /// Tells the server only when connected, but disposes ClientState and ClientAfkHandler
        /// either way; the ?. skips a service that is not registered.
        /// </summary>
        internal void Disconnect(DisconnectReason reason)
        {
            if (IsConnected == true)
            {
                // Calls the base overload that takes an inform flag, not this one-argument method,
                // so there is no recursion.
                Disconnect(informServer: true, reason);
            }

            CoreBusServices.Get<ClientState>(useGhosts: false)?.Dispose();
            CoreBusServices.Get<ClientAfkHandler>(useGhosts: false)?.Dispose();
        }

        /// <summary>
        /// Passes this instance as the owner of the registration, so handlers can stay private
        /// methods of this class.
        /// </summary>
        internal void Register<T>(int id, Action<T> onReceive) where T : IRecvPacket => Register(this, id, onReceive);

        /// <summary>
        /// A null argument leaves that flag unchanged. For example,
        /// SetEmailPrompts(showNewsletterSignupButton: false) sets only ShowNewsletterSignup and
        /// keeps PromptForEmail.
        /// </summary>
        internal void SetEmailPrompts(bool? promptForEmail = null, bool? showNewsletterSignupButton = null)
        {
            if (promptForEmail != null)
            {
                PromptForEmail = (bool)promptForEmail;
            }

            if (showNewsletterSignupButton != null)
            {
                ShowNewsletterSignup = (bool)showNewsletterSignupButton;
            }
        }

        /// <summary>
        /// Sends the exception files the entry point left in the local Logs folder, each once.
        /// </summary>
        internal void SendStackTraces()
        {
            // With no local Logs folder there is nothing to send.
            if (!Directory.Exists(Platform.PathLocalLogs))
                return;

            // Each file is read whole, sent, then deleted, so a later call does not send it again.
            // If a read throws, the loop stops, and that file and the rest stay for the next call.
            foreach (string file in Directory.GetFiles(Platform.PathLocalLogs, "trace-exception-*.txt"))
            {
                Send(new CmsgClientStackTrace(Path.GetFileName(file), File.ReadAllText(file)));
                File.Delete(file);
            }
        }

        #region Receive

        private void ReceiveVersionAck(SmsgVersionAck p)
        {
            EventSink.InvokeVersionAck(p.VersionIsAcceptable);
        }

        private void ReceiveEncryptionAck(SmsgEncryptionAck p)
        {
            // Hands on the packet's reader unparsed; subscribers read the rest of the payload.
            EventSink.InvokeEncryptionAck(p.Reader);
        }

        /// <summary>
        /// The features object is built in three steps: enabled bits, then blocked bits, then
        /// access level. Only then does the login event see it.
        /// </summary>
        private void ReceiveSmsgLoginAck(SmsgLoginAck p)
        {
            Tracer.Debug($"[Login response] {p.ResponseCode}, Features={p.EnabledFeatures}");
            var features = new LegacyFeatures(p.EnabledFeatures);
            features.BlockFeatures(p.BlockedFeatures);
            features.AddAccessLevel(p.AccessLevel);
            EventSink.InvokeLoginAcknowledged(p.ResponseCode, features);
        }

        /// <summary>
        /// Disconnects through the base overload first, so ClientState and the AFK handler are not
        /// disposed here. Reasons not listed in the switch close the connection without a message
        /// box.
        /// </summary>
        private void ReceiveSmsgKick(SmsgKick p)
        {
            Tracer.Debug($"[Kicked] {p.Reason}");
            Disconnect(true, p.Reason);

            switch (p.Reason)
            {
                // Shutdown and lockdown show the same localized text, entry 42.
                case DisconnectReason.ServerShuttingDown:
                    // An empty button array shows the box with no buttons.
                    Msgbox.Show((string)AutoLocalizeNumbers.Localize(42), Array.Empty<MsgboxBtnDef>());
                    break;
                case DisconnectReason.ServerLockdown:
                    Msgbox.Show((string)AutoLocalizeNumbers.Localize(42), Array.Empty<MsgboxBtnDef>());
                    break;
                case DisconnectReason.ClientKicked:
                    Msgbox.Show((string)AutoLocalizeNumbers.Localize(43), Array.Empty<MsgboxBtnDef>());
                    break;
                case DisconnectReason.ClientBanned:
                    Msgbox.Show((string)AutoLocalizeNumbers.Localize(44), Array.Empty<MsgboxBtnDef>());
                    break;
            }
        }

        private void ReceiveAgreementRequirement(SmsgAgreementReq p)
        {
            EventSink.InvokeAgreementRequirement(p.Filename, p.CRC32, p.CRC32B);
        }

        private void ReceiveSmsgMessage(SmsgMessage p)
        {
            // The event gets Sender as received; only the debug line below differs for an empty
            // sender.
            EventSink.InvokeMessage(p.MsgType, p.Sender, p.Message, p.ClassColorOverride);

            if (String.IsNullOrEmpty(p.Sender))
            {
                Tracer.Debug($"[Message] {p.Message}");
            }
            else
            {
                Tracer.Debug($"[Message] {p.Sender}: {p.Message}");
            }
        }

        private void ReceiveSmsgMessageLocalized(SmsgMessageLocalized p)
        {
            // The localized template is filled with the packet's args. String.Format throws a
            // FormatException if the template names more placeholders than there are args.
            string message = String.Format((string)Localized.Get(p.Message), p.Args);
            // Localized messages have no sender, and -1 is passed as the class color override.
            EventSink.InvokeMessage(p.MsgType, null, message, -1);
            Tracer.Debug($"[Localized] {message}");
        }

        private void ReceiveSmsgHeartbeat(SmsgHeartbeat p)
        {
            // Echoes the server's OriginTime back unchanged.
            Send(new CmsgHeartbeatResponse(p.OriginTime));
        }

        private void ReceiveSmsgPing(SmsgPing p)
        {
            Ping = p.Ping;
        }

        private void ReceiveSmsgPlaySound(SmsgPlaySound p)
        {
            // Plays nothing if no AudioService is registered.
            CoreBusServices.Get<AudioService>()?.PlaySoundEffect(p.SoundEffect);
        }

        private void ReceiveGalleryListAck(SmsgGalleryListAck p)
        {
            EventSink.InvokeGalleryListReceived(p);
        }

        private void ReceiveUpdateEntities(SmsgUpdateEntities p)
        {
            // Passes the raw reader, so entity parsing happens in the subscribers.
            EventSink.InvokeEntityUpdatePacketReceived(p.Reader);
        }

        private void ReceiveCreateCharacterAck(SmsgGalleryCreateCharacterAck p)
        {
            EventSink.InvokeGalleryCreateCharacterAck(p.Reason);
        }

        private void ReceiveDeleteCharacterAck(SmsgGalleryDeleteCharacterAck p)
        {
            EventSink.InvokeGalleryDeleteCharacterAck(p.Reason);
        }

        /// <summary>
        /// ClientState is replaced outright. The previous AFK handler is disposed before a fresh,
        /// initialized one takes its registration.
        /// </summary>
        private void ReceiveChooseCharAck(SmsgGalleryChooseCharAck p)
        {
            //Set up client state
            CoreBusServices.Register(new ClientState(), overwriteExisting: true);
            CoreBusServices.Get<ClientAfkHandler>(useGhosts: false)?.Dispose();

            //Set up AFK watcher
            CoreBusServices.Register(new ClientAfkHandler().Initialize(), overwriteExisting: true);

            // Raised after both services are registered, so world-enter subscribers can already
            // fetch them.
            EventSink.InvokeWorldEnter(p.Serial, p.GameID, p.AccountTimeSeconds, p.LoginTimeUtc, p.GameTimeSeconds);
        }

        private void ReceiveSelectGameAllowed(SmsgSelectGameAllowed p)
        {
            // Both flags come from this packet, so the email prompt state is refreshed each time
            // game selection is allowed.
            SetEmailPrompts(p.PromptForEmail, p.ShowNewsletterSignupButton);
            EventSink.InvokeSelectGameAllowed();
        }

        private void ReceiveSelectGameAck(SmsgSelectGameAck p)
        {
            EventSink.InvokeSelectGameAcknowledged(p.GameID);
        }

        private void ReceiveAccountDataResponse(SmsgAccountDataResponse p)
        {
            EventSink.InvokeAccountDataMessage(p);
        }

        private void ReceiveLogoutToGalleryAck(SmsgLogoutToGalleryAck p)
        {
            // Unlike Disconnect, these lookups use Get's default ghost setting.
            CoreBusServices.Get<ClientState>()?.Dispose();
            CoreBusServices.Get<ClientAfkHandler>()?.Dispose();
            EventSink.InvokeLogoutToGallery();
        }

        /// <summary>
        /// Same enable-then-block build as at login, but no access level is added. Registration
        /// here does not pass overwriteExisting.
        /// </summary>
        private void ReceiveFeaturesEnabled(SmsgFeaturesEnabled p)
        {
            var features = new LegacyFeatures(p.EnabledValue);
            features.BlockFeatures(p.BlockedValue);
            CoreBusServices.Register(features);
        }

        private void ReceiveAchievementUpdate(SmsgAchievementUpdate p)
        {
            // A complete list raises both events with the first argument true, even when a list is
            // empty, so subscribers can replace their data.
            if (p.IsCompleteList == true)
            {
                EventSink.InvokeAchievementUpdate(true, true, p.AccountData);
                EventSink.InvokeAchievementUpdate(true, false, p.CharacterData);
            }
            else
            {
                // A partial update raises only for non-empty lists. For example, 0 account entries
                // and 2 character entries raise one event: (false, false, CharacterData).
                if (p.AccountData.Count > 0)
                {
                    EventSink.InvokeAchievementUpdate(false, true, p.AccountData);
                }

                if (p.CharacterData.Count > 0)
                {
                    EventSink.InvokeAchievementUpdate(false, false, p.CharacterData);
                }
            }
        }

        private void ReceiveKeepEnter(SmsgKeepEnter p)
        {
            EventSink.InvokeKeepEnter(p);
        }

        private void ReceiveVendorSellingAck(SmsgVendorContainer p)
        {
            EventSink.InvokeVendorSellingAck(p.VendorSerial, p.SellingContainerSerial);
        }

        private void ReceiveBuyItemAck(SmsgItemBuyAck p)
        {
            EventSink.InvokeItemBuyAck(p.AckCode, p.Gold, p.Serial);
        }

        private void ReceiveSellItemAck(SmsgItemSellAck p)
        {
            EventSink.InvokeItemSellAck(p.AckCode, p.Gold, p.SoldItemSerial);
        }

        private void ReceiveDungeonMap(SmsgDungeonMap p)
        {
            // The exact type is compared, so the mode is loaded only on the first map while
            // outside the dungeon. Later maps in the same mode skip to the event.
            if (CoreBusServices.Get<CoreKernel>().CurrentMode.GetType() != typeof(ModeDungeon))
            {
                // Chat history is cleared only on entering the dungeon, not on each map.
                CoreBusServices.Get<ClientState>().ChatCache.ClearAllMessages(true);

                //Load Dungeon Crawling mode
                Serial playerSerial = CoreBusServices.Get<ClientState>(useGhosts: false)?.PlayerSerial ?? Serial.MinusOne;

                if (playerSerial == Serial.MinusOne)
                {
                    // Entering requires a player serial from ClientState. A missing ClientState
                    // also yields MinusOne through ?? and ends here.
                    throw new Exception("Attempted to enter dungeon without receiving player serial.");
                }

                CoreBusServices.Get<CoreKernel>().LoadMode(new ModeDungeon(playerSerial));
            }

            // Raised after any mode switch, so a newly loaded ModeDungeon receives this first map.
            EventSink.InvokeDungeonMap(p);
        }

        private void ReceiveDungeonMove(SmsgDungeonMove p)
        {
            EventSink.InvokeDungeonMove(p.MoveData);
        }

        private void ReceiveDungeonMoveDeny(SmsgDungeonMoveDeny p)
        {
            EventSink.InvokeDungeonMoveDeny(p.DenyReason);
        }

        private void ReceiveDungeonRemoveEntity(SmsgDungeonRemoveEntity p)
        {
            EventSink.InvokeDungeonRemoveEntity(p.GUID);
        }

        private void ReceiveDungeonExit(SmsgDungeonExit p)
        {
            EventSink.InvokeDungeonExit();
        }

        private void ReceiveDungeonDeath(SmsgDungeonDeath p)
        {
            EventSink.InvokeDungeonDeath();
        }

        private void ReceiveDungeonPortrait(SmsgDungeonPortrait p)
        {
            EventSink.InvokeDungeonPortrait(p);
        }

        private void ReceiveDungeonMapDiff(SmsgDungeonMapDiff p)
        {
            EventSink.InvokeDungeonMapDiff(p);
        }

        private void ReceiveDungeonExploreFloatingText(SmsgDungeonExploreFloatingText p)
        {
            EventSink.InvokeDungeonExploreFloatingText(p);
        }

        private void ReceiveDungeonChallenge(SmsgChallengeRequest p)
        {
            EventSink.InvokeChallengeReceiveRequest(p.Serial);
        }

        private void ReceiveDungeonAutomapUpdate(SmsgDungeonAutomapUpdate p)
        {
            EventSink.InvokeDungeonAutomapStateChange(p.PacketType);
        }

        private void ReceiveDungeonShowLoot(SmsgDungeonShowLoot p)
        {
            EventSink.InvokeDungeonShowLoot(p.LootType);
        }

        private void ReceiveDungeonAutomapDataRequest(SmsgDungeonAutomapDataRequest p)
        {
            EventSink.InvokeDungeonAutomapDataRequest(p.RequestIndex);
        }

        private void ReceiveDungeonAutomapData(SmsgDungeonAutomapData p)
        {
            // The data is forwarded as received, together with its UncompressedLength; expanding
            // it is left to the subscriber.
            EventSink.InvokeDungeonAutomapDataReceived(p.Index, p.UncompressedLength, p.Data);
        }

        private void ReceiveItemPickupAck(SmsgItemPickupAck p)
        {
            EventSink.InvokeItemPickupAck(p.Serial, p.Response, p.Amount);
        }

        private void ReceiveItemContentsAck(SmsgItemContentsAck p)
        {
            EventSink.InvokeItemContentsAck(p.ContainerSerial, p.Slots);
        }

        private void ReceiveContentsChanged(SmsgEntityContentsChanged p)
        {
            EventSink.InvokeContentsChanged(p.ContainingSerial, p.ItemSerial, p.WasAdded, p.NewSlot);
        }

        private void ReceiveDungeonShowSecrets(SmsgDungeonShowSecrets p)
        {
            // Count, tiles and caster go on separately; the handler does not check Count against
            // Tiles.
            EventSink.InvokeDungeonShowSecrets(p.SecretType, p.Count, p.Tiles, p.CasterSerial);
        }

        private void ReceiveContextMenu(SmsgShowContextMenu p)
        {
            EventSink.InvokeShowContextMenu(p.Menu);
        }

        private void ReceivePromptString(SmsgShowPromptString p)
        {
            EventSink.InvokeShowPromptString(p.Prompt);
        }

        private void ReceiveItemDropAck(SmsgItemDropAck p)
        {
            EventSink.InvokeItemDropAck(p.TargetSerial, p.Response);
        }

        private void ReceiveBattleState(SmsgBattleState p)
        {
            // Champion-battle flag, players and monsters go on together as one battle state.
            EventSink.InvokeBattleState(p.IsChampionBattle, p.Players, p.Monsters);
        }

        private void ReceiveBattlePartyReady(SmsgBattlePartyReady p)
        {
            EventSink.InvokeBattlePartyReady(p.FleeAllowed, p.Data);
        }

        private void ReceiveBattleRound(SmsgBattleRound p)
        {
            // Like the entity update, the round is passed as a reader, and its contents are parsed
            // by the subscriber.
            EventSink.InvokeBattleRound(p.Reader);
        }

        private void ReceiveBattleEnd(SmsgBattleEnd p)
        {
            // ChallengeWin travels with the end type, so one event covers normal and challenge
            // endings.
            EventSink.InvokeBattleEnd(p.EndType, p.ChallengeWin);
        }

        private void ReceivePartyRequest(SmsgPartyRequest p)
        {
            EventSink.InvokePartyReceiveRequest(p.Serial);
        }

        private void ReceivePartyUpdate(SmsgPartyUpdate p)
        {
            // Count and Members are forwarded separately, as the packet carries them.
            EventSink.InvokePartyUpdate(p.Count, p.Members);
        }

        private void ReceiveSocialAllSerials(SmsgSocialAllSerials p)
        {
            // Social and tavern packets are passed whole, so subscribers read whichever fields
            // they need.
            EventSink.InvokeSocialAllSerials(p);
        }

        private void ReceiveTavernBoardMessage(SmsgTavernBoardMessage p)
        {
            EventSink.InvokeSocialBoardMessage(p);
        }

        private void ReceiveTavernRecordMessage(SmsgTavernRecordsMessage p)
        {
            EventSink.InvokeSocialRecordsMessage(p);
        }

        private void ReceiveGuildMessage(SmsgGuildMessage p)
        {
            EventSink.InvokeGuildMessageReceived(p);
        }

        private void ReceiveGuildInvitation(SmsgGuildInvitation p)
        {
            EventSink.InvokeGuildInvitationReceived(p);
        }

        private void ReceiveAccountNote(SmsgAccountNote p)
        {
            EventSink.InvokeReceiveAccountNotePacket(p);
        }

        private void ReceiveSpeedRunDataResponse(SmsgSpeedRunData p)
        {
            // Speed-run data is forwarded whole, like the account note above.
            EventSink.InvokeSpeedRunDataReceived(p);
        }
        #endregion
    }
}
