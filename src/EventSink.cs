/*
 * A process-wide hub of static delegate fields that decouples the code raising client events
 * (connection, login, gallery, world, dungeon, items, battle, party, social, guild, achievements,
 * drawing, disconnect) from the code reacting to them. Subscribers attach handlers to a field, and
 * producers call the matching Invoke method. Each Invoke method passes its arguments to exactly
 * one field through a null-conditional call, so raising an event with no subscribers does nothing.
 * Handlers run synchronously on the caller's thread in the order they were attached. An exception
 * from one handler skips the remaining handlers and propagates back to the Invoke caller.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.Data;
using BELRIRA.Core.Display;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Entities;
using BELRIRA.Packets.Account;
using BELRIRA.Packets.Admin;
using BELRIRA.Packets.Dungeon;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Tavern;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Legacy.Systems.Achievements;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Packets;

namespace BELRIRA
{
    /// <summary>
    /// Being static, the class holds exactly one set of subscriptions for the whole process. Its
    /// only state is these delegate fields, and a handler stays attached, keeping its target object
    /// reachable, until it is removed.
    /// </summary>
    internal static class EventSink
    {
        /// <summary>
        /// Carries whether the server accepted the client's version. A plain field rather than an
        /// event, so any code in the assembly can invoke it or overwrite it with "=", which drops
        /// every handler already attached.
        /// </summary>
        internal static Action<Boolean>                 ConnectionVersionAcknowledged;

        /// <summary>
        /// Hands subscribers the reader itself rather than a parsed packet, so whatever reads the
        /// encryption acknowledgement payload lives in the handlers.
        /// </summary>
        internal static Action<IReader>                 ConnectionEncryptionAcknowledged;

        /// <summary>
        /// Signature of Disconnect. GameKernel's handler switches to the play mode and shows a
        /// lost-connection message box only when isPlannedDisconnect is false.
        /// </summary>
        internal delegate void DisconnectedEventHandler(
            Boolean isPlannedDisconnect,
            DisconnectReason reason);

        
        /// <summary>
        /// Receives the login response code together with the feature set granted to the account.
        /// </summary>
        internal static LoginAcknowledgedHandler        LoginAcknowledged;
        /// <summary>
        /// Carries a name and two UInt32 values that InvokeAgreementRequirement forwards untouched.
        /// </summary>
        internal static Action<String, UInt32, UInt32>  AgreementRequirement;

        /// <summary>
        /// Dungeon entry and movement: the map packet, a serial paired with a position for each
        /// move, and a UInt16 reason code for a denied move.
        /// </summary>
        internal static ReceiveDungeonMapHandler        DungeonEnterMap;
		internal static ReceiveDungeonMoveHandler       DungeonMove;
		internal static ReceiveDungeonMoveDenyHandler   DungeonMoveDeny;
        /// <summary>
        /// Raised by InvokeDungeonRemoveEntity with an Int32 guid rather than a Serial.
        /// </summary>
        internal static ReceiveDungeonRemoveEntity      DungeonRemoveEntityHandler;

        /// <summary>
        /// Gallery and game-selection flow: permission to select a game, the chosen UInt16 game id,
        /// the gallery list, and the results of deleting and creating characters.
        /// </summary>
        internal static SelectGameAllowedHandler        SelectGameAllowed;
        internal static Action<UInt16>                  SelectGameAcknowledged;
        internal static GalleryListReceivedHandler      GalleryListReceived;
        internal static Action<DeleteCharFailReason>    GalleryDeleteCharacterAck;
        internal static GalleryCreateCharacterAckHandler GalleryCreateCharacterAck;
        internal static Action<SmsgAccountDataResponse> AccountDataReceived;
        /// <summary>
        /// Parameterless notifications. Subscribers learn only that the transition happened and
        /// must read any further state elsewhere.
        /// </summary>
        internal static Action                          LogoutToGallery;
        /// <summary>
        /// Raised by InvokeWorldEnter with the entering serial, game id, account time in seconds,
        /// login time in UTC and game time in seconds.
        /// </summary>
        internal static WorldEnterHandler               WorldEnter;
        internal static Action                          MoveToStreet;
        /// <summary>
        /// Receives a ChatMessage built inside InvokeMessage rather than the raw fields.
        /// </summary>
        internal static Action<ChatMessage>             MessageReceived;

        /// <summary>
        /// Like ConnectionEncryptionAcknowledged, subscribers get the reader and decode the entity
        /// update themselves.
        /// </summary>
        internal static Action<IReader>                 EntityUpdatePacketReceived;

        /// <summary>
        /// Dungeon-state notifications. Exit and death carry no data, while the portrait, map-diff
        /// and floating-text events pass their packets through unchanged.
        /// </summary>
        internal static Action                          DungeonExit;
        internal static Action                          DungeonDeath;
        internal static Action<SmsgDungeonPortrait>     DungeonPortrait;
        internal static Action<SmsgDungeonMapDiff>      DungeonMapDiff;
        internal static Action<SmsgDungeonExploreFloatingText>
                                                        DungeonExploreFloatingText;
        /// <summary>
        /// Item flow. The pick-up and drop requests carry only a serial or a target and slot, while
        /// their Ack counterparts add an EItemPickupResponse, and the pick-up ack also carries an
        /// amount.
        /// </summary>
        internal static Action<SmsgKeepEnter>           KeepEnter;
        internal static VendorContainerAckHandler       VendorContainerAck;
        internal static ItemBuyAckHandler               ItemBuyAck;
        internal static ItemSellAckHandler              ItemSellAck;
        internal static ItemPickUpHandler               ItemPickUp;
        internal static ItemPickUpAckHandler            ItemPickUpAck;
        internal static ItemDropHandler                 ItemDrop;
        internal static ItemDropAckHandler              ItemDropAck;
        /// <summary>
        /// Container events: ItemContentsAck delivers a container's full list of item serials,
        /// while ContentsChanged reports a single item added or removed with its new slot.
        /// </summary>
        internal static ItemContentsAckHandler          ItemContentsAck;
        internal static ContentsChangedHandler          ContentsChanged;
        internal static ItemUseHandler                  ItemUse;
        /// <summary>
        /// Arguments arrive as the target player's serial followed by the item serial, matching
        /// InvokeItemTrade's parameter order.
        /// </summary>
        internal static Action<Serial, Serial>          ItemTrade;
        internal static SkillHandler                    Skill;
        
        /// <summary>
        /// Arguments are the secret type, a count, the revealed tiles as byte pairs, and the
        /// caster's serial. The count is forwarded as given, independently of the array's length.
        /// </summary>
        internal static Action<UInt16, UInt16, Tuple<Byte, Byte>[], Serial>  DungeonShowSecrets;
        internal static Action<ContextMenu>             ShowContextMenu;
        internal static Action<PromptString>            ShowPromptString;
        /// <summary>
        /// Battle lifecycle: initial state, readiness, per-round data, and the end result.
        /// </summary>
        internal static BattleStateHandler              BattleState;
        internal static BattleReadyHandler              BattleReady;
        internal static BattleRoundHandler              BattleRound;
        internal static BattleEndHandler                BattleEnd;
        /// <summary>
        /// BattleItemLook and BattleItemUse share ItemUseHandler with ItemUse, so a single handler
        /// method can attach to any of the three.
        /// </summary>
        internal static ItemUseHandler					BattleItemLook;
        internal static ItemUseHandler					BattleItemUse;

        /// <summary>
        /// Four of the party events share PartyRequestHandler and take one Serial. PartySendRequest
        /// and PartyReceiveRequest differ only in direction, so subscribers must pick the right
        /// field.
        /// </summary>
        internal static PartyRequestHandler             PartySendRequest;
        internal static PartyRequestHandler             PartyReceiveRequest;
        internal static PartyResponseHandler            PartySendResponse;
        internal static PartyUpdateHandler              PartyUpdate;
        internal static Action                          PartyLeave;
        internal static PartyRequestHandler             PartyKick;
        internal static PartyRequestHandler             PartyPromote;

        /// <summary>
        /// Tavern and social packets, each forwarded as a whole packet object.
        /// </summary>
        internal static Action<SmsgSocialAllSerials>    SocialAllSerials;
        internal static Action<SmsgTavernBoardMessage>  SocialBoardMessage;
        internal static Action<SmsgTavernRecordsMessage> SocialRecordsMessage;

        /// <summary>
        /// Raised after a player or item object is updated, carrying the updated object itself.
        /// </summary>
        internal static Action<GenericPlayer>           OnMobileUpdated;
        internal static Action<GenericItem>             OnItemUpdated;
        internal static Action<SmsgAccountNote>         ReceiveAccountNotePacket;
        internal static Action<SmsgGuildMessage>        GuildMessageReceived;
        internal static Action<SmsgGuildInvitation>     GuildInvitationReceived;
        /// <summary>
        /// Carries no data. Subscribers read the guild census from wherever it was stored.
        /// </summary>
        internal static Action                          GuildCensusReceived;
        internal static Action<Serial>                  GuildRosterMemberUpdate;

        /// <summary>
        /// Challenge requests mirror the party request and response events, but use plain Action
        /// types instead of named delegates.
        /// </summary>
        internal static Action<Serial>                  ChallengeSendRequest;
        internal static Action<Serial>                  ChallengeReceiveRequest;
        internal static Action<Boolean>                 ChallengeSendResponse;

        /// <summary>
        /// Receives a raw byte describing the kind of automap update, which
        /// InvokeDungeonAutomapStateChange forwards without interpretation.
        /// </summary>
        internal static Action<Byte>					DungeonAutomapStateChange;
        internal static AchievementUpdateHandler        AchievementUpdate;
        internal static DungeonShowLootHandler			DungeonShowLoot;

        /// <summary>
        /// Automap transfer: a request identified by an Int32 index, and a reply carrying that
        /// index, an uncompressed length and the data bytes.
        /// </summary>
        internal static DungeonAutomapDataRequestHandler DungeonAutomapDataRequest;
        internal static DungeonAutomapDataReceivedHandler DungeonAutomapDataReceived;
        internal static SpeedRunDataReceivedHandler     SpeedRunDataReceived;
        /// <summary>
        /// The second argument is null when no subindex applies, which is the default in
        /// InvokeLocalizationMissing.
        /// </summary>
        internal static Action<Int32, Int32?>           LocalizationMissing;
        /// <summary>
        /// Receives the display batch and the total elapsed seconds.
        /// </summary>
        internal static DrawHandler                     BeforeDraw;
        internal static Action                          ConnectionSuccess;
        internal static Action                          ConnectionFailure;
        internal static DisconnectedEventHandler        Disconnect;
        /// <summary>
        /// Intended to run ahead of Disconnect. The ordering between the two depends entirely on
        /// whoever calls InvokeBeforeDisconnect and InvokeDisconnect.
        /// </summary>
        internal static Action                          BeforeDisconnect;
        /// <summary>
        /// Receives an Int32 count from InvokeMsgBoxDisplay.
        /// </summary>
        internal static Action<Int32>                   MsgBoxDisplay;
        /// <summary>
        /// Declared as an event, unlike every other member here. Code outside EventSink can only
        /// add or remove handlers, and only InvokeTargetCancelled can raise it.
        /// </summary>
        internal static event Action                    TargetCancelled;

        
        /// <summary>
        /// With no subscriber attached, the login response is silently discarded.
        /// </summary>
        internal static void InvokeLoginAcknowledged(
            ELoginAttemptResponseCodes responseCode,
            LegacyFeatures features) =>
            LoginAcknowledged?.Invoke(responseCode, features);

        internal static void InvokeAgreementRequirement(
            String name,
            UInt32 crc32,
            UInt32 crc32b) =>
            AgreementRequirement?.Invoke(name, crc32, crc32b);

        internal static void InvokeVersionAck(
            Boolean versionIsAcceptable) =>
            EventSink.ConnectionVersionAcknowledged?.Invoke(versionIsAcceptable);

        internal static void InvokeEncryptionAck(
            IReader reader) =>
            ConnectionEncryptionAcknowledged?.Invoke(reader);

        internal static void InvokeSelectGameAllowed() =>
            SelectGameAllowed?.Invoke();

        internal static void InvokeSelectGameAcknowledged(
            UInt16 gameID) =>
            SelectGameAcknowledged?.Invoke(gameID);

        internal static void InvokeGalleryListReceived(
            SmsgGalleryListAck p) =>
            GalleryListReceived?.Invoke(p);

        internal static void InvokeGalleryDeleteCharacterAck(
            DeleteCharFailReason reason) =>
            GalleryDeleteCharacterAck?.Invoke(reason);

        internal static void InvokeGalleryCreateCharacterAck(
            CreateCharResponse reason) =>
            GalleryCreateCharacterAck?.Invoke(reason);

        internal static void InvokeAccountDataMessage(
            SmsgAccountDataResponse p) =>
            AccountDataReceived?.Invoke(p);

        internal static void InvokeSpeedRunDataReceived(
            SmsgSpeedRunData p) =>
            SpeedRunDataReceived?.Invoke(p);

        internal static void InvokeLogoutToGallery() =>
            LogoutToGallery?.Invoke();

        /// <summary>
        /// Forwards all five values in the same order as WorldEnterHandler's parameters.
        /// </summary>
        internal static void InvokeWorldEnter(
            Serial serial,
            Int32 gameID,
            Int32 accountTimeSeconds,
            DateTime loginTimeUtc,
            Single gameTimeSeconds) =>
            WorldEnter?.Invoke(
                serial,
                gameID,
                accountTimeSeconds,
                loginTimeUtc,
                gameTimeSeconds);

        /// <summary>
        /// The ChatMessage is constructed only when MessageReceived has a subscriber, because a
        /// null-conditional call skips evaluating its arguments. When the caller omits
        /// classColorOverride it defaults to -1.
        /// </summary>
        internal static void InvokeMessage(
            EMessageType msgType,
            String name,
            String text,
            SByte classColorOverride = -1) =>
			MessageReceived?.Invoke(
				new ChatMessage(msgType, name, text, classColorOverride));

        internal static void InvokeMoveToStreet() =>
            MoveToStreet?.Invoke();

        internal static void InvokeKeepEnter(
            SmsgKeepEnter p) =>
            KeepEnter?.Invoke(p);

        /// <summary>
        /// Raises VendorContainerAck, passing the vendor serial first and the selling container
        /// serial second.
        /// </summary>
        internal static void InvokeVendorSellingAck(
            Serial vendorSerial,
            Serial vendorSellingSerial) =>
            VendorContainerAck?.Invoke(
                vendorSerial,
                vendorSellingSerial);

        /// <summary>
        /// Buy and sell acknowledgements share EItemBuySellAckCode. Both pass along a gold amount
        /// and the serial of the item involved.
        /// </summary>
        internal static void InvokeItemBuyAck(
            EItemBuySellAckCode ackCode,
            Int32 gold,
            Serial boughtItemSerial) =>
            ItemBuyAck?.Invoke(
                ackCode,
                gold,
                boughtItemSerial);

        internal static void InvokeItemSellAck(
            EItemBuySellAckCode ackCode,
            Int32 gold,
            Serial soldItemSerial) =>
            ItemSellAck?.Invoke(
                ackCode,
                gold,
                soldItemSerial);

        internal static void InvokeEntityUpdatePacketReceived(
            IReader reader) =>
			EntityUpdatePacketReceived?.Invoke(reader);

        internal static void InvokeOnMobileUpdated(
            GenericPlayer player) =>
            OnMobileUpdated?.Invoke(player);

        internal static void InvokeOnItemUpdated(
            GenericItem item) =>
            OnItemUpdated?.Invoke(item);

        internal static void InvokeDungeonMap(
			SmsgDungeonMap p) =>
			DungeonEnterMap?.Invoke(p);
		internal static void InvokeDungeonMove(
			SerialWithPosition move) =>
			DungeonMove?.Invoke(move);
		internal static void InvokeDungeonMoveDeny(
			UInt16 denyReason) =>
			DungeonMoveDeny?.Invoke(denyReason);

		internal static void InvokeDungeonRemoveEntity(
            Int32 guid) =>
            DungeonRemoveEntityHandler?.Invoke(guid);

        /// <summary>
        /// No validation happens here. A count that disagrees with tiles.Length reaches subscribers
        /// as is.
        /// </summary>
        internal static void InvokeDungeonShowSecrets(
            UInt16 secretType,
            UInt16 count,
            Tuple<Byte, Byte>[] tiles,
            Serial casterSerial) =>
            DungeonShowSecrets?.Invoke(
                secretType,
                count,
                tiles,
                casterSerial);

        /// <summary>
        /// Written as a block body, but it behaves the same as the expression-bodied Invoke
        /// methods.
        /// </summary>
        internal static void InvokeShowContextMenu(
            ContextMenu menu)
        {
            EventSink.ShowContextMenu?.Invoke(menu);
        }

        internal static void InvokeShowPromptString(
            PromptString prompt) =>
            ShowPromptString?.Invoke(prompt);

        internal static void InvokeDungeonShowLoot(
            ELootType lootType) =>
            DungeonShowLoot?.Invoke(lootType);

        internal static void InvokeDungeonExit() =>
            DungeonExit?.Invoke();

        internal static void InvokeDungeonDeath() =>
            DungeonDeath?.Invoke();

        internal static void InvokeDungeonPortrait(
            SmsgDungeonPortrait p) =>
            DungeonPortrait?.Invoke(p);

        internal static void InvokeDungeonMapDiff(
            SmsgDungeonMapDiff p) =>
            DungeonMapDiff?.Invoke(p);

        internal static void InvokeDungeonExploreFloatingText(
            SmsgDungeonExploreFloatingText p) =>
            DungeonExploreFloatingText?.Invoke(p);

        internal static void InvokeItemPickup(
            Serial itemSerial) =>
            EventSink.ItemPickUp?.Invoke(itemSerial);

        internal static void InvokeItemPickupAck(
            Serial itemSerial,
            EItemPickupResponse response,
            Int32 amount) =>
            EventSink.ItemPickUpAck?.Invoke(
                itemSerial,
                response,
                amount);

        internal static void InvokeItemDrop(
            Serial target,
            Byte slot) =>
            EventSink.ItemDrop?.Invoke(target, slot);

        internal static void InvokeItemDropAck(
            Serial target,
            EItemPickupResponse response) =>
            EventSink.ItemDropAck?.Invoke(
                target,
                response);

		/// <summary>
		/// The contents array is passed by reference, so every subscriber sees the same array
		/// instance.
		/// </summary>
		internal static void InvokeItemContentsAck(
			Serial itemSerial,
			Serial[] contents) =>
			EventSink.ItemContentsAck?.Invoke(itemSerial, contents);

		internal static void InvokeContentsChanged(
			Serial containingSerial,
			Serial itemSerial,
			Boolean wasAdded,
			Int32 newSlot) =>
			EventSink.ContentsChanged?.Invoke(
				containingSerial,
				itemSerial,
				wasAdded,
				newSlot);

		internal static void InvokeItemUse(
			Serial target) =>
			EventSink.ItemUse?.Invoke(target);

		internal static void InvokeItemTrade(
			Serial targetPlayer,
			Serial itemSerial) =>
			EventSink.ItemTrade?.Invoke(targetPlayer, itemSerial);

		internal static void InvokeSkill(
			Int32 skillID,
			Boolean isSpell,
			Boolean isHelp) =>
			Skill?.Invoke(skillID, isSpell, isHelp);

        /// <summary>
        /// Being inside EventSink is what allows this method to raise the TargetCancelled event.
        /// </summary>
        internal static void InvokeTargetCancelled() =>
            EventSink.TargetCancelled?.Invoke();

        internal static void InvokeChallengeSendRequest(
            Serial serial) =>
            EventSink.ChallengeSendRequest?.Invoke(serial);

        internal static void InvokeChallengeReceiveRequest(
            Serial serial) =>
            EventSink.ChallengeReceiveRequest?.Invoke(serial);

        internal static void InvokeChallengeSendResponse(
            Boolean approve) =>
            EventSink.ChallengeSendResponse?.Invoke(approve);

		internal static void InvokeDungeonAutomapStateChange(
			Byte automapUpdateEventType) =>
			EventSink.DungeonAutomapStateChange?.Invoke(
				automapUpdateEventType);

		internal static void InvokeDungeonAutomapDataRequest(
			Int32 index) =>
			EventSink.DungeonAutomapDataRequest?.Invoke(index);

		/// <summary>
		/// Passes the data together with its uncompressed length, so any decompression happens in
		/// the subscribers.
		/// </summary>
		internal static void InvokeDungeonAutomapDataReceived(
			Int32 index,
            Int32 uncompressedLength,
			Byte[] data) =>
			EventSink.DungeonAutomapDataReceived?.Invoke(
                index,
                uncompressedLength,
                data);

        internal static void InvokePartySendRequest(
            Serial target) =>
            EventSink.PartySendRequest?.Invoke(target);

        internal static void InvokePartyReceiveRequest(
            Serial requestor) =>
            EventSink.PartyReceiveRequest?.Invoke(requestor);

        internal static void InvokePartySendResponse(
            Boolean approve) =>
            EventSink.PartySendResponse?.Invoke(approve);

        /// <summary>
        /// Forwards count and serials separately. Subscribers should rely on count rather than
        /// assuming it equals serials.Length.
        /// </summary>
        internal static void InvokePartyUpdate(
            Int32 count,
            Serial[] serials) =>
            EventSink.PartyUpdate?.Invoke(count, serials);

        internal static void InvokePartyLeave() =>
            EventSink.PartyLeave?.Invoke();
        internal static void InvokePartyKick(
            Serial target) =>
            EventSink.PartyKick?.Invoke(target);

        internal static void InvokePartyPromote(
            Serial target) =>
            EventSink.PartyPromote?.Invoke(target);

        /// <summary>
        /// The player data and enemy monsters arrive as arrays, alongside a flag marking a champion
        /// battle.
        /// </summary>
        internal static void InvokeBattleState(
            Boolean isChampionBattle,
            BattleStateDataPlayer[] players,
            GenericMonster[] enemies) =>
            BattleState?.Invoke(isChampionBattle, players, enemies);

        internal static void InvokeBattlePartyReady(
            Boolean fleeAllowed,
            BattleReadyData[] data) =>
            BattleReady?.Invoke(fleeAllowed, data);

        /// <summary>
        /// Takes the concrete PacketReader rather than IReader and passes the reader itself, so the
        /// round's data is decoded inside the BattleRound handlers.
        /// </summary>
        internal static void InvokeBattleRound(
            PacketReader reader) =>
            BattleRound?.Invoke(reader);
        internal static void InvokeBattleEnd(
            EBattleEndType endType,
            Boolean challengeWin) =>
            BattleEnd?.Invoke(endType, challengeWin);

        internal static void InvokeBattleItemLook(
            Serial itemSerial) =>
            BattleItemLook?.Invoke(itemSerial);

        internal static void InvokeBattleItemUse(
            Serial itemSerial) =>
            BattleItemUse?.Invoke(itemSerial);

        internal static void InvokeSocialAllSerials(
            SmsgSocialAllSerials packet) =>
            SocialAllSerials?.Invoke(packet);

        internal static void InvokeSocialBoardMessage(
            SmsgTavernBoardMessage packet) =>
            SocialBoardMessage?.Invoke(packet);

        internal static void InvokeSocialRecordsMessage(
            SmsgTavernRecordsMessage packet) =>
            SocialRecordsMessage?.Invoke(packet);

        internal static void InvokeReceiveAccountNotePacket(
            SmsgAccountNote packet) =>
            ReceiveAccountNotePacket?.Invoke(packet);

        internal static void InvokeGuildMessageReceived(
            SmsgGuildMessage packet) =>
            GuildMessageReceived?.Invoke(packet);

        internal static void InvokeGuildInvitationReceived(
            SmsgGuildInvitation packet) =>
            GuildInvitationReceived?.Invoke(packet);

        internal static void InvokeGuildCensusReceived() =>
            GuildCensusReceived?.Invoke();

        internal static void InvokeGuildRosterMemberUpdate(
            Serial serial) =>
            GuildRosterMemberUpdate?.Invoke(serial);

        /// <summary>
        /// The two flags tell subscribers whether the list is complete and whether it belongs to
        /// account data. The list instance is handed over unchanged.
        /// </summary>
        internal static void InvokeAchievementUpdate(
            Boolean isCompleteList,
            Boolean isAccountData,
            List<AchievementStatus> statusList) =>
            AchievementUpdate?.Invoke(isCompleteList, isAccountData, statusList);

        /// <summary>
        /// Callers that pass only locidx produce a null subindex for subscribers.
        /// </summary>
        internal static void InvokeLocalizationMissing(
            Int32 locidx,
            Int32? subindex = null) =>
            LocalizationMissing?.Invoke(locidx, subindex);

        /// <summary>
        /// Runs BeforeDraw handlers with the batch they can add to, plus the elapsed total seconds.
        /// </summary>
        internal static void InvokeBeforeDraw(
            DisplayBatch batch,
            Double totalSeconds) =>
            BeforeDraw?.Invoke(batch, totalSeconds);

        internal static void InvokeConnectionSuccess() =>
            ConnectionSuccess?.Invoke();

        internal static void InvokeConnectionFailure() =>
            ConnectionFailure?.Invoke();

        internal static void InvokeBeforeDisconnect() =>
            BeforeDisconnect?.Invoke();

        /// <summary>
        /// GameKernel subscribes to Disconnect in its LoadContent. Raising it before that
        /// subscription exists skips the kernel's mode reset and message box.
        /// </summary>
        internal static void InvokeDisconnect(
            Boolean isPlannedDisconnect,
            DisconnectReason reason) =>
            Disconnect?.Invoke(isPlannedDisconnect, reason);

        internal static void InvokeMsgBoxDisplay(Int32 count) =>
            MsgBoxDisplay?.Invoke(count);

        /// <summary>
        /// Signature of BeforeDraw.
        /// </summary>
        internal delegate void DrawHandler(
            DisplayBatch batch,
            Double totalSeconds);
    }
}
