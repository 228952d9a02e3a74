/*
 * Keeps the client's view of the game world for one session: the players and items the server has
 * described, the local player's identity and play time, party, targeting, achievements, speed-run
 * timing and the item held on the pointer. The constructor subscribes to many static EventSink
 * events. Most handlers either update these caches or turn a UI action into a packet sent through
 * ClientPacketHandlers. Entity update packets fill the player and item dictionaries through
 * GetPlayer and GetItem. Items created without a name are queued, and Slice sends them to the
 * server once per frame as a single request. A disconnect runs Dispose, which removes every
 * subscription and unregisters the instance from CoreBusServices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Constants;
using BELRIRA.Core.Data;
using BELRIRA.Core.IO;
using BELRIRA.Core.Input;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.Modes.CharEdit;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Achievements;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Legacy.Systems.Guilds;
using BELRIRA.Packets;
using BELRIRA.Packets.Admin;
using BELRIRA.Packets.Dungeon;
using BELRIRA.Packets.Dungeon.Party;
using BELRIRA.Packets.Entities;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Client
{
    public class ClientState
    {
        /// <summary>
        /// Guards Dispose so a second call, for example from the disconnect handler after an
        /// explicit dispose, does nothing.
        /// </summary>
        private bool _IsDisposed = false;

        /// <summary>
        /// Full-list achievement updates replace these lists, and partial updates replace entries
        /// by ID; 512 is only the starting capacity.
        /// </summary>
        internal readonly List<AchievementStatus> AchievementsAccount = new List<AchievementStatus>(512);
        internal readonly List<AchievementStatus> AchievementsCharacter = new List<AchievementStatus>(512);

        /// <summary>
        /// Cache of every player built from entity updates, keyed by serial. Entries are replaced
        /// but never removed here.
        /// </summary>
        private readonly Dictionary<Serial, GenericPlayer> _Mobiles = new Dictionary<Serial, GenericPlayer>();
        private readonly Dictionary<Serial, GenericItem> _Items = new Dictionary<Serial, GenericItem>();
        /// <summary>
        /// Serials of items created locally without a name, waiting for Slice to request their
        /// details in one batch.
        /// </summary>
        private readonly List<Serial> _UnknownItems = new List<Serial>();

        private TimeSpan _AccountPlayedTime;
        private TimeSpan _PlayerPlayedTime;
        /// <summary>
        /// Login time from the world-enter event; both played-time properties add the time elapsed
        /// since it.
        /// </summary>
        private DateTime _PlayerLoginTimeUTC;

        private int _MapIndex = 0;

        private readonly LegacyClientChatCache _ChatCache = new LegacyClientChatCache();
        private readonly LegacyClientGuildCache _GuildCache = new LegacyClientGuildCache();
        /// <summary>
        /// Serials of players currently in the world. A social packet replaces it wholesale, and
        /// entity updates add or remove single players as their game mode changes.
        /// </summary>
        private readonly List<Serial> _AllSerials = new List<Serial>();

        /// <summary>
        /// The handlers are attached to static events, so each subscription keeps this instance
        /// alive until Dispose removes it.
        /// </summary>
        internal ClientState()
        {
            EventSink.WorldEnter += EventSink_WorldEnter;
            EventSink.MoveToStreet += EventSink_MoveToStreet;
            EventSink.EntityUpdatePacketReceived += EventSink_ActorUpdatePacketReceived;
            EventSink.KeepEnter += EventSink_KeepEnter;
            EventSink.SocialAllSerials += EventSink_SocialAllSerials;
            EventSink.Disconnect += EventSink_Disconnected;
            EventSink.DungeonExit += EventSink_DungeonExit;
            EventSink.DungeonDeath += EventSink_DungeonDeath;
            EventSink.ItemPickUp += EventSink_ItemPickUp;
            EventSink.ItemPickUpAck += EventSink_ItemPickUpAck;
            EventSink.DungeonEnterMap += EventSink_DungeonMap;
            EventSink.ItemDrop += EventSink_ItemDrop;
            EventSink.ItemDropAck += EventSink_ItemDropAck;
            EventSink.ItemContentsAck += EventSink_ItemContentsAck;
            EventSink.ContentsChanged += EventSink_ContentsChanged;
            EventSink.ItemUse += EventSink_ItemUse;
            EventSink.ItemTrade += EventSink_ItemTrade;
            EventSink.PartySendRequest += EventSink_PartySendRequest;
            EventSink.PartySendResponse += EventSink_PartySendResponse;
            EventSink.PartyLeave += EventSink_PartyLeave;
            EventSink.PartyKick += EventSink_PartyKick;
            EventSink.PartyPromote += EventSink_PartyPromote;
            EventSink.ReceiveAccountNotePacket += EventSink_AccountNotes;
            EventSink.GuildMessageReceived += EventSink_GuildMessage;
            EventSink.GuildInvitationReceived += EventSink_GuildInvitation;
            EventSink.ChallengeSendRequest += EventSink_ChallengeSendRequest;
            EventSink.ChallengeSendResponse += EventSink_ChallengeSendResponse;
            EventSink.AchievementUpdate += EventSink_AchievementUpdate;
            EventSink.ShowPromptString += EventSink_ShowPromptString;
            EventSink.Skill += EventSink_Skill;
            EventSink.PartyUpdate += EventSink_PartyUpdate;
            EventSink.SpeedRunDataReceived += EventSink_SpeedRunData;

            EventSink.LocalizationMissing += EventSink_LocalizationMissing;
            EventSink.MsgBoxDisplay += EventSink_MsgBoxDisplay;
        }

        /// <summary>
        /// Every event attached in the constructor must be removed here, or the static events would
        /// keep calling this instance after a new ClientState is created.
        /// </summary>
        public void Dispose()
        {
            if (_IsDisposed)
                return;

            _IsDisposed = true;

            _ChatCache.Dispose();

            EventSink.WorldEnter -= EventSink_WorldEnter;
            EventSink.MoveToStreet -= EventSink_MoveToStreet;
            EventSink.EntityUpdatePacketReceived -= EventSink_ActorUpdatePacketReceived;
            EventSink.KeepEnter -= EventSink_KeepEnter;
            EventSink.SocialAllSerials -= EventSink_SocialAllSerials;
            EventSink.Disconnect -= EventSink_Disconnected;
            EventSink.DungeonExit -= EventSink_DungeonExit;
            EventSink.DungeonDeath -= EventSink_DungeonDeath;
            EventSink.ItemPickUp -= EventSink_ItemPickUp;
            EventSink.ItemPickUpAck -= EventSink_ItemPickUpAck;
            EventSink.DungeonEnterMap -= EventSink_DungeonMap;
            EventSink.ItemDrop -= EventSink_ItemDrop;
            EventSink.ItemContentsAck -= EventSink_ItemContentsAck;
            EventSink.ContentsChanged -= EventSink_ContentsChanged;
            EventSink.ItemDropAck -= EventSink_ItemDropAck;
            EventSink.ItemUse -= EventSink_ItemUse;
            EventSink.ItemTrade -= EventSink_ItemTrade;
            EventSink.PartySendRequest -= EventSink_PartySendRequest;
            EventSink.PartySendResponse -= EventSink_PartySendResponse;
            EventSink.PartyLeave -= EventSink_PartyLeave;
            EventSink.PartyKick -= EventSink_PartyKick;
            EventSink.PartyPromote -= EventSink_PartyPromote;
            EventSink.ReceiveAccountNotePacket -= EventSink_AccountNotes;
            EventSink.GuildMessageReceived -= EventSink_GuildMessage;
            EventSink.GuildInvitationReceived -= EventSink_GuildInvitation;
            EventSink.ChallengeSendRequest -= EventSink_ChallengeSendRequest;
            EventSink.ChallengeSendResponse -= EventSink_ChallengeSendResponse;
            EventSink.AchievementUpdate -= EventSink_AchievementUpdate;
            EventSink.ShowPromptString -= EventSink_ShowPromptString;
            EventSink.Skill -= EventSink_Skill;
            EventSink.PartyUpdate -= EventSink_PartyUpdate;
            EventSink.SpeedRunDataReceived -= EventSink_SpeedRunData;

            EventSink.LocalizationMissing -= EventSink_LocalizationMissing;
            EventSink.MsgBoxDisplay -= EventSink_MsgBoxDisplay;

            CoreBusServices.Unregister<ClientState>();
        }

        #region Events

        /// <summary>
        /// Seeds the session: the player serial that GetPlayer and PickedUpItem depend on, then the
        /// played-time baselines. It then loads the street mode and asks the server for speed-run
        /// data, whose reply lands in EventSink_SpeedRunData.
        /// </summary>
        private void EventSink_WorldEnter(Serial serial, int gameID, int accountTimeSeconds, DateTime loginTimeUtc, float gameTimeSeconds)
        {
            PlayerSerial = serial;
            _PlayerLoginTimeUTC = loginTimeUtc;
            // Account time arrives as whole seconds, while game time arrives as a float and keeps
            // its fraction through FromSeconds.
            _AccountPlayedTime = new TimeSpan(0, 0, accountTimeSeconds);
            _PlayerPlayedTime = TimeSpan.FromSeconds(gameTimeSeconds);

            CoreBusServices.Get<CoreKernel>().LoadMode(new ModeStreet());

            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgSpeedRunDataRequest());
        }

        private void EventSink_MoveToStreet()
        {
            CoreBusServices.Get<CoreKernel>().LoadMode(new ModeStreet());
        }

        /// <summary>
        /// The packet is a run of records, each preceded by a marker byte; reading stops at the
        /// first marker that is not 1. Each record holds an int serial, a 7-bit-encoded game ID and
        /// 7-bit-encoded options, followed by the entity body.
        /// </summary>
        private void EventSink_ActorUpdatePacketReceived(IReader reader)
        {
            while (reader.ReadByte() == 1)
            {
                Serial serial = reader.ReadInt();
                int gameid = reader.Read7BitInt();

                // Passed by reference into player deserialization, starting at zero for each
                // record.
                int version = 0;
                int options = reader.Read7BitInt();

                if (serial.IsMobile)
                {
                    // The same options value is read as character flags for players and as item
                    // flags for items.
                    ECharacterSerialization asCharOptions = (ECharacterSerialization)options;
                    // Creates the player if it is unknown or cached under a different game ID, so
                    // every mobile record has an object to deserialize into.
                    GenericPlayer p = GetPlayer(serial, gameid, true);
                    p.Deserialize(reader, asCharOptions, ref version);
                    EventSink.InvokeOnMobileUpdated(p);
                    // Keeps AllSerials in line with the player's mode: a player who leaves the
                    // world is removed, and anyone in the world is added once with no duplicates.
                    if (p.GameMode == EGameMode.NotInWorld && _AllSerials.Contains(p.Serial))
                    {
                        _AllSerials.Remove(p.Serial);
                    }
                    else if (p.GameMode != EGameMode.NotInWorld)
                    {
                        if (!_AllSerials.Contains(p.Serial))
                            _AllSerials.Add(p.Serial);
                    }
                }
                else if (serial.IsItem)
                {
                    EItemSerialization asItemOptions = (EItemSerialization)options;
                    // Always yields an item for a valid type. A new unnamed item is also queued
                    // for the batched request in Slice.
                    GenericItem p = GetItem(serial, gameid);
                    p.Deserialize(reader, asItemOptions, 0);
                    // Asks for a container's contents only once, so repeated updates of the same
                    // container do not resend the request.
                    if (p.IsContainer && !p.ClientOnly_Container_HasRequestedItems)
                        p.ClientOnly_Container_RequestContents();
                    EventSink.InvokeOnItemUpdated(p);
                }
                else
                    Tracer.Debug("Received unknown item type?");
            }
        }

        /// <summary>
        /// The speed-run time is stored with the moment the server measured it, so SpeedRunTime can
        /// keep counting locally between updates.
        /// </summary>
        private void EventSink_SpeedRunData(SmsgSpeedRunData p)
        {
            IsSpeedRunEligibleSP = p.IsSpeedRunEligibleSP;
            IsSpeedRunEligibleMP = p.IsSpeedRunEligibleMP;
            _SpeedRunTime = TimeSpan.FromSeconds(p.SpeedRunTimeSeconds);
            _SpeedRunUpdateTimeUTC = p.SpeedRunUpdateTimeUtc;
        }

        private void EventSink_LocalizationMissing(int locidx, int? subindex)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgMessageLocalizedMissing(locidx, subindex));

        }

        /// <summary>
        /// Any disconnect, planned or not, ends this state by removing all of its subscriptions.
        /// </summary>
        private void EventSink_Disconnected(bool isPlannedDisconnect, DisconnectReason reason)
        {
            Dispose();
        }

        private void EventSink_DungeonMap(SmsgDungeonMap p)
        {
            _MapIndex = p.MapIndex;
        }

        /// <summary>
        /// Clears the chat cache before returning to the street, so messages from the dungeon are
        /// not shown there.
        /// </summary>
        private void EventSink_DungeonExit()
        {
            _ChatCache.ClearAllMessages();
            CoreBusServices.Get<CoreKernel>().LoadMode(new ModeStreet());
        }

        /// <summary>
        /// The message box's OK button runs the same path as a normal dungeon exit.
        /// </summary>
        private void EventSink_DungeonDeath()
        {
            Msgbox.Show(AutoLocalizeNumbers.Localize(101),
                new MsgboxBtnDef(AutoLocalizeNumbers.Localize(69), EventSink_DungeonDeath_OnClickOK));
        }

        private void EventSink_DungeonDeath_OnClickOK(AMsgbox msgbox)
        {
            EventSink_DungeonExit();
        }

        private void EventSink_KeepEnter(SmsgKeepEnter p)
        {
            CoreBusServices.Get<CoreKernel>().LoadMode(new ModeEditChar(GameSafe.GameID, p));
        }

        /// <summary>
        /// Replaces the in-world serial list with the server's full list. Tavern mode is loaded
        /// only when it is not already active, so a repeated packet does not reset chat or reload
        /// the mode.
        /// </summary>
        private void EventSink_SocialAllSerials(SmsgSocialAllSerials packet)
        {
            _AllSerials.Clear();
            foreach (Serial s in packet.Serials)
                _AllSerials.Add(s);

            if (!(CoreBusServices.Get<CoreKernel>().CurrentMode is ModeTavern))
            {
                _ChatCache.ClearAllMessages();
                _ChatCache.ResetChatMessageHandledState();
                CoreBusServices.Get<CoreKernel>().LoadMode(new ModeTavern());
            }
        }

        private void EventSink_AccountNotes(SmsgAccountNote packet)
        {
            // Reuses an open notes window when there is one and adds a new one only otherwise, so
            // there is never more than one from this path.
            UiWindowAccountNotes window = CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiWindowAccountNotes>();

            if (window == null)
                window = CoreBusServices.Get<UserInterface>().ChildAdd(new UiWindowAccountNotes());

            window.ReceiveNotesPacket(packet);
        }

        private void EventSink_GuildMessage(SmsgGuildMessage p)
        {
            _GuildCache.ReceiveMessage(p);
        }

        private void EventSink_GuildInvitation(SmsgGuildInvitation p)
        {
            _GuildCache.ReceiveInvitation(p);
        }

        private int _LastSkillIndex = -1;
        private bool _LastSkillWasSpell = false;

        /// <summary>
        /// Help requests are ignored, so they never overwrite the last skill that was actually
        /// used.
        /// </summary>
        private void EventSink_Skill(int skillID, bool isSpell, bool isHelp)
        {
            if (isHelp)
                return;

            _LastSkillIndex = skillID;
            _LastSkillWasSpell = isSpell;
        }

        /// <summary>
        /// Returns false until a non-help skill event has arrived, because -1 marks that no skill
        /// has been recorded.
        /// </summary>
        internal bool GetLastSkill(out int skillID, out bool isSpell)
        {
            skillID = _LastSkillIndex;
            isSpell = _LastSkillWasSpell;

            return _LastSkillIndex != -1;
        }

        private void EventSink_ShowPromptString(PromptString prompt)
        {
            // Prompts with no valid serial are dropped, since the response packet must carry that
            // serial back to the server.
            if (prompt == null || !prompt.Serial.IsValid)
                return;

            Msgbox.ShowPrompt(prompt, PromptString_OnOK, PromptString_OnCancel);
        }

        /// <summary>
        /// Sends the entered text back with the prompt's identifier and serial so the server can
        /// match it to its request.
        /// </summary>
        private void PromptString_OnOK(PromptString prompt, string promptValue)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPromptStringResponse(prompt.PromptIdentifier, prompt.Serial, promptValue));
        }

        /// <summary>
        /// Cancelling sends nothing to the server.
        /// </summary>
        private void PromptString_OnCancel(AMsgbox msgbox)
        {

        }

        /// <summary>
        /// While any message box is open (count above zero), the item on the pointer is hidden; it
        /// shows again when the count returns to zero. The controller may not be registered yet,
        /// which is why it is fetched without requiring it.
        /// </summary>
        private void EventSink_MsgBoxDisplay(int count)
        {
            bool val = count == 0;

            var controller = CoreBusServices.Get<UiPointerController>(false);
            if (controller != null)
                controller.HidePickedupItem = !val;
        }

        #region DungeonItemEvents

        /// <summary>
        /// Pickups are ignored while a target is being chosen, so a click meant for targeting does
        /// not also grab an item.
        /// </summary>
        private void EventSink_ItemPickUp(Serial serial)
        {
            if (HasTarget)
                return;

            // GetItem creates an item for an unknown serial, so this null check is reached only
            // when item creation itself returns null.
            GenericItem item = GetItem(serial);
            if (item == null)
                return;

            // Holding Shift takes half the stack, rounded up: a stack of 5 gives ceil(2.5) = 3 and
            // a stack of 1 gives 1. Otherwise the whole stack is taken.
            int amount = (CoreBusServices.Get<BELRIRA.Core.Input.IInput>().IsShiftDown ? (int)Math.Ceiling(item.StackCurrent / 2f) : item.StackCurrent);

            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonPickupItem(serial, amount));

            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.Items_Inv_Pickup);
        }

        private void EventSink_ItemPickUpAck(Serial serial, EItemPickupResponse response, int amount)
        {
        }

        /// <summary>
        /// Resetting the hold time first makes AllowDropPickedUpItem false again right after any
        /// drop attempt.
        /// </summary>
        private void EventSink_ItemDrop(Serial target, byte slot)
        {
            PickedUpItemTime = 0;

            // A target of Serial.MinusOne is sent straight to the server with none of the
            // usability or slot checks below.
            if (target == Serial.MinusOne)
            {
                CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonDropItem(target, slot));
                return;
            }

            // Whether the held item can be used is worked out once, against the local player and
            // whether that player is in a dungeon. The checks below then choose which message to
            // show.
            EItemUseResponse useResponse = PickedUpItem.CanUse(
                GetPlayer() as YsPlayer,
                GetPlayer().GameMode == EGameMode.InDungeon);

            if (useResponse == EItemUseResponse.FailPlayerDead)
            {
                EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(102), -1);
                return;
            }

            IHasItems container = GetContainer(target);
            if (container == null)
            {
                EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(103), -1);
                return;
            }

            if (useResponse == EItemUseResponse.FailUnknownError)
            {
                EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(104), -1);
                return;
            }

            // Class and level limits are enforced only for slots 0 to 5 of a player. Other slots
            // and item containers skip them and go straight to the slot check.
            if (container is GenericPlayer && slot >= 0 && slot <= 5)
            {
                if (useResponse == EItemUseResponse.FailWrongClass)
                {
                    EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(105), -1);
                    return;
                }

                if (useResponse == EItemUseResponse.FailCharLvl)
                {
                    EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(106, PickedUpItem.CharLevelRequirement), -1);
                    return;
                }
            }

            // The last local check is whether this item may sit in this slot of the chosen
            // container. Only if it passes is the drop sound played and the request sent.
            if (!PickedUpItem.CanPlaceInThisSlot(container, (EItemSlot)slot))
            {
                EventSink.InvokeMessage(EMessageType.Flavor, string.Empty, AutoLocalizeNumbers.Localize(107), -1);
                return;
            }

            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.Items_Inv_Drop);
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonDropItem(target, slot));
        }

        private void EventSink_ItemDropAck(Serial target, EItemPickupResponse response)
        {
        }

        /// <summary>
        /// Contents are applied only to a known container. A reply for a serial that is not a
        /// container is ignored.
        /// </summary>
        private void EventSink_ItemContentsAck(Serial itemSerial, Serial[] contents)
        {
            GenericItem itemContainer = GetItem(itemSerial);
            if (itemContainer == null || !itemContainer.IsContainer)
                return;

            itemContainer.ClientOnly_Container_SetContents(this, contents);
        }

        /// <summary>
        /// Applies one add or remove to a player's or a container item's slots. Added items go
        /// through GetItem, so an item seen here for the first time is created and, if unnamed,
        /// queued for details.
        /// </summary>
        private void EventSink_ContentsChanged(Serial containingSerial, Serial itemSerial, bool wasAdded, int newSlot)
        {
            if (containingSerial.IsMobile)
            {
                GenericPlayer player = GetPlayer(containingSerial);
                if (player == null)
                    return;

                if (wasAdded)
                    player.ClientOnly_SetItem(newSlot, GetItem(itemSerial));
                else
                    player.ClientOnly_RemoveItem(itemSerial);
            }
            else if (containingSerial.IsItem)
            {
                GenericItem item = GetItem(containingSerial);
                if (item == null || !item.IsContainer)
                    return;

                if (wasAdded)
                    item.ClientOnly_SetItem(newSlot, GetItem(itemSerial));
                else
                    item.ClientOnly_RemoveItem(itemSerial);
            }

        }

        /// <summary>
        /// Like pickup, item use is blocked while a target is being chosen.
        /// </summary>
        private void EventSink_ItemUse(Serial serial)
        {
            if (HasTarget)
                return;

            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonUseItem(serial));
        }

        private void EventSink_ItemTrade(Serial targetPlayerSerial, Serial itemSerial)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonTradeItem(targetPlayerSerial, itemSerial));
        }

        private void EventSink_PartySendRequest(Serial target)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPartyJoinRequest(target));
        }

        private void EventSink_PartySendResponse(bool approve)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPartyJoinResponse(approve));
        }

        private void EventSink_PartyLeave()
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPartyLeave());
        }

        private void EventSink_PartyPromote(Serial target)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPartyLeader(target));
        }

        private void EventSink_PartyKick(Serial target)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgPartyKick(target));
        }

        #endregion

        private void EventSink_ChallengeSendRequest(Serial serial)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgChallengeRequest(serial));
        }

        private void EventSink_ChallengeSendResponse(bool approve)
        {
            CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgChallengeResponse(approve));
        }

        /// <summary>
        /// A complete list replaces the account or character list outright. A partial list removes
        /// any entry with the same ID before adding the new one, so updated entries move to the end
        /// and a later duplicate in one update wins over an earlier one.
        /// </summary>
        private void EventSink_AchievementUpdate(bool isCompleteList, bool isAccountData, List<AchievementStatus> statusList)
        {
            if (isCompleteList)
            {
                if (isAccountData)
                {
                    AchievementsAccount.Clear();
                    foreach (AchievementStatus d in statusList)
                        AchievementsAccount.Add(d);
                }
                else
                {
                    AchievementsCharacter.Clear();
                    foreach (AchievementStatus d in statusList)
                        AchievementsCharacter.Add(d);
                }

            }
            else
            {
                if (isAccountData)
                {
                    foreach (AchievementStatus status in statusList)
                    {
                        AchievementsAccount.RemoveAll(new Predicate<AchievementStatus>(delegate (AchievementStatus d) { return d.ID == status.ID; }));
                        AchievementsAccount.Add(status);
                    }
                }
                else
                {
                    foreach (AchievementStatus status in statusList)
                    {
                        AchievementsCharacter.RemoveAll(new Predicate<AchievementStatus>(delegate (AchievementStatus d) { return d.ID == status.ID; }));
                        AchievementsCharacter.Add(status);
                    }
                }
            }
        }

        #endregion Events

        /// <summary>
        /// Called once per frame. It flushes all queued unknown item serials as one entity request
        /// and clears the queue.
        /// </summary>
        public void Slice()
        {
            lock (_UnknownItems)
            {
                if (_UnknownItems.Count > 0)
                {
                    CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgEntityRequest(_UnknownItems));
                    _UnknownItems.Clear();
                }
            }

            // Adds up how long the current item has been held, and resets to zero when nothing is
            // held; AllowDropPickedUpItem compares this total with Settings.ClickSeconds.
            GenericItem pickedUpItem = PickedUpItem;

            if (pickedUpItem != null)
                PickedUpItemTime += CoreBusServices.FrameSeconds;
            else
                PickedUpItemTime = 0;
        }

        #region Items and Players

        internal GenericPlayer GetPlayer()
        {
            return GetPlayer(PlayerSerial);
        }

        internal Serial PlayerSerial
        {
            get;
            private set;
        }

        /// <summary>
        /// The account's stored total plus the time since this login. It is only meaningful after
        /// the world-enter event has set the baselines.
        /// </summary>
        internal TimeSpan AccountPlayedTime
        {
            get { return (DateTime.UtcNow - _PlayerLoginTimeUTC) + _AccountPlayedTime; }
        }

        internal TimeSpan PlayerPlayedTime
        {
            get { return (DateTime.UtcNow - _PlayerLoginTimeUTC) + _PlayerPlayedTime; }
        }

        internal LegacyClientChatCache ChatCache
        {
            get { return _ChatCache; }
        }

        internal LegacyClientGuildCache GuildCache
        {
            get { return _GuildCache; }
        }

        internal bool PlayerInGuild
        {
            get { return _GuildCache?.HasGuild ?? false; }
        }

        internal int MapIndex
        {
            get { return _MapIndex; }
        }

        internal List<Serial> AllSerials
        {
            get { return _AllSerials; }
        }

        /// <summary>
        /// Players are looked up first, then items. An item counts only if it is a container, and
        /// any other serial gives null.
        /// </summary>
        internal IHasItems GetContainer(Serial serial)
        {
            GenericPlayer player;
            if (_Mobiles.TryGetValue(serial, out player))
                return player;

            GenericItem item;
            if (_Items.TryGetValue(serial, out item) && item.IsContainer)
                return item;

            return null;
        }

        internal GenericPlayer GetPlayer(Serial serial)
        {
            GenericPlayer player;
            if (_Mobiles.TryGetValue(serial, out player))
                return player;

            return null;
        }

        /// <summary>
        /// A cached player is returned only when its game ID matches. Otherwise, with creation
        /// allowed, a new player of the type for that game ID replaces the cache entry under the
        /// same serial.
        /// </summary>
        internal GenericPlayer GetPlayer(Serial serial, int gameID, bool createIfDoesNotExist = false)
        {
            GenericPlayer player;
            if (_Mobiles.TryGetValue(serial, out player) && player.GameID == gameID)
                return player;

            if (createIfDoesNotExist)
            {
                player = Reflections.Create<GenericPlayer>(GameIDs.GetPlayerType(gameID), serial);
                _Mobiles[serial] = player;
                return player;
            }

            return null;
        }

        /// <summary>
        /// A cached item is kept only if it belongs to the current game. Otherwise a fresh item is
        /// built for gameID, or for the current game when gameID is 0, and it replaces any cached
        /// entry.
        /// </summary>
        internal GenericItem GetItem(Serial serial, int gameID = 0)
        {
            GenericItem item;
            if (_Items.TryGetValue(serial, out item) && GameIDs.IsItemForGame(item.GameID, GameSafe.GameID))
                return item;

            if (gameID == 0)
                gameID = GameSafe.GameID;

            item = Reflections.Create<GenericItem>(GameIDs.GetItemType(gameID), serial);
            if (item != null)
                _Items[serial] = item;

            // Items without a name are queued once for the batched request in Slice; the Contains
            // check keeps duplicates out of the queue.
            if (item != null && !item.ClientOnly_HasName && !_UnknownItems.Contains(item.Serial))
                _UnknownItems.Add(item.Serial);

            return item;
        }

        /// <summary>
        /// Like GetItem, but a cached item of another type is replaced by a new one of type T under
        /// the same serial.
        /// </summary>
        internal T GetItem<T>(Serial serial)
            where T : GenericItem
        {
            GenericItem item;
            if (_Items.TryGetValue(serial, out item) && item is T)
                return (T)item;

            item = Reflections.Create<GenericItem>(typeof(T), serial);
            if (item != null)
                _Items[serial] = item;

            if (!item.ClientOnly_HasName && !_UnknownItems.Contains(item.Serial))
                _UnknownItems.Add(item.Serial);

            return (T)item;
        }

        #endregion Items and Players

        #region Picked up Items

        /// <summary>
        /// A held item can be dropped only after it has been held for at least
        /// Settings.ClickSeconds.
        /// </summary>
        public bool AllowDropPickedUpItem
        {
            get { return PickedUpItem != null && PickedUpItemTime >= Settings.ClickSeconds; }
        }

        /// <summary>
        /// The held item is whatever the local player has in slot 7. The result is null when there
        /// is no player or that slot is empty.
        /// </summary>
        internal GenericItem PickedUpItem
        {
            get
            {
                GenericPlayer player = GetPlayer();
                if (player == null)
                    return null;

                GenericItem item = player.GetItem(7);
                if (item == null)
                    return null;

                return item;
            }
        }

        internal double PickedUpItemTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null both when nothing is held and when the held item is not a T.
        /// </summary>
        internal T GetPickedUpItem<T>()
            where T : GenericItem
        {
            GenericItem item = PickedUpItem;
            if (item == null || !(item is T))
                return null;
            return item as T;
        }

        #endregion Picked up Items

        #region Targetting

        internal bool HasTarget
        {
            get { return TargetType != ETargetType.None; }
        }

        /// <summary>
        /// _TargetOffset0 holds either a skill ID or an item serial cast to int, depending on the
        /// targeting type. _TargetOffset1 holds the spell flag for skills and is false for items.
        /// </summary>
        private ETargetType _TargettingType = ETargetType.None;
        private int _TargetOffset0 = 0;
        private bool _TargetOffset1 = false;
        private bool _TargetUndeadOnly = false;
        private bool _TargetMageOnly = false;

        internal ETargetType TargetType
        {
            get { return _TargettingType; }
        }

        internal int TargetSkillID { get { return _TargetOffset0; } }
        internal int TargetItemSerial { get { return _TargetOffset0; } }
        internal bool TargetSkillIsSpell { get { return _TargetOffset1; } }

        internal bool TargetUndeadOnly { get { return _TargetUndeadOnly; } }
        internal bool TargetMageOnly { get { return _TargetMageOnly; } }

        /// <summary>
        /// The pointer is always reset, but the cancel event fires only when a target was active.
        /// The stored skill ID or item serial and the spell flag are left as they were.
        /// </summary>
        internal void ClearTarget()
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Standard);
            if (HasTarget)
            {
                EventSink.InvokeTargetCancelled();

                _TargettingType = ETargetType.None;
                _TargetUndeadOnly = false;
                _TargetMageOnly = false;
            }
        }

        internal void AddTargetPhysicalAttack()
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Targetting);
            _TargettingType = ETargetType.PhysicalAttack;
        }

        /// <summary>
        /// Each AddTarget method switches the pointer to targeting and records what the next
        /// SendTarget will send. They do not clear earlier state first, so the undead-only and
        /// mage-only flags survive from an enemy-skill target until ClearTarget runs.
        /// </summary>
        internal void AddTargetSkillAlly(int skillID, bool isSpell)
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Targetting);
            _TargettingType = ETargetType.UseSkillAlly;
            _TargetOffset0 = skillID;
            _TargetOffset1 = isSpell;
        }

        internal void AddTargetSkillEnemy(int skillID, bool isSpell, bool isUndeadOnly, bool isMageOnly)
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Targetting);
            _TargettingType = ETargetType.UseSkillEnemy;
            _TargetOffset0 = skillID;
            _TargetOffset1 = isSpell;
            _TargetUndeadOnly = isUndeadOnly;
            _TargetMageOnly = isMageOnly;
        }

        internal void AddTargetItemAlly(Serial itemSerial)
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Targetting);
            _TargettingType = ETargetType.UseItemAlly;
            _TargetOffset0 = (int)itemSerial;
            _TargetOffset1 = false;
        }

        internal void AddTargetItemEnemy(Serial itemSerial)
        {
            CoreBusServices.Get<IPointerController>().SetPointerType(EPointerType.Targetting);
            _TargettingType = ETargetType.UseItemEnemy;
            _TargetOffset0 = (int)itemSerial;
            _TargetOffset1 = false;
        }

        /// <summary>
        /// Sends nothing when no target is active. Every active type sends a use-skill packet built
        /// from the stored ID value, the spell flag and the chosen serial. Targeting stays active
        /// after sending.
        /// </summary>
        internal void SendTarget(Serial serial)
        {
            switch (_TargettingType)
            {
                default:
                case ETargetType.None:
                    return;

                case ETargetType.PhysicalAttack:
                case ETargetType.UseSkillAlly:
                case ETargetType.UseSkillEnemy:
                case ETargetType.UseItemAlly:
                case ETargetType.UseItemEnemy:
                    CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonUseSkill(TargetSkillID, TargetSkillIsSpell, serial));
                    break;
            }
        }

        #endregion

        #region Party

        /// <summary>
        /// Member list from the last party update, with the leader expected at index 0. It is null
        /// before any update arrives.
        /// </summary>
        Serial[] _PartyMembers = null;
        /// <summary>
        /// Reused one-element array holding only the local player, returned when not in a party, so
        /// callers always get a non-empty array.
        /// </summary>
        readonly Serial[] _PartyMembersMyPlayerOnly = new Serial[1];

        internal Serial[] PartyMembers
        {
            get
            {
                if (IsInParty)
                    return _PartyMembers;

                _PartyMembersMyPlayerOnly[0] = PlayerSerial;
                return _PartyMembersMyPlayerOnly;
            }
        }

        internal bool IsInParty
        {
            // A list with only the local player in it does not count as a party.
            get { return (_PartyMembers != null && _PartyMembers.Length > 1); }
        }

        internal bool IsPartyLeader
        {
            // With no party data at all the local player counts as leader. Otherwise the first
            // member is taken to be the leader.
            get { return (_PartyMembers == null || _PartyMembers[0] == PlayerSerial); }
        }

        internal Serial PartyLeaderSerial
        {
            get { return IsInParty ? PartyMembers[0] : PlayerSerial; }
        }

        /// <summary>
        /// The array is stored as given; the count argument is not used.
        /// </summary>
        private void EventSink_PartyUpdate(int count, Serial[] members)
        {
            _PartyMembers = members;
        }

        #endregion

        #region SpeedRuns

        internal bool IsSpeedRunEligibleSP { get; private set; } = false;
        internal bool IsSpeedRunEligibleMP { get; private set; } = false;

        private DateTime _SpeedRunUpdateTimeUTC;
        private TimeSpan _SpeedRunTime = TimeSpan.Zero;

        /// <summary>
        /// The server's last speed-run time plus the time elapsed since it was reported, so the
        /// value keeps rising between updates.
        /// </summary>
        internal TimeSpan SpeedRunTime { get { return (DateTime.UtcNow - _SpeedRunUpdateTimeUTC) + _SpeedRunTime; } }

        #endregion
    }
}
