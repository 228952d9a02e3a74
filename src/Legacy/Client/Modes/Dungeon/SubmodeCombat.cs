/*
 * Runs the client side of one monster battle, driven by server battle events that Initialize
 * subscribes to and Dispose unsubscribes from. A BattleState replaces the monster list, lays every
 * combatant onto the tile grid and then sends one state ack. A BattleReady sets flee permission
 * and each player's shown action, and decides whether the local player may choose an action.
 * Skill, item, flee and tile clicks either send a CmsgBattleChooseAction straight away or leave a
 * pending target in ClientState for a later tile click to complete. BattleRound packets are queued
 * and replayed on a background thread that decodes action codes one by one until RoundEnds, which
 * waits for effects to finish and sends CmsgBattleRoundPlayed. The round queue is shared between
 * the event thread and the playback thread under a lock, and the ack, waiting and cannot-act flags
 * link these stages together.
 */
#region ========== Using ==========

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Constants;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Skills;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Dungeon;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;
using BELRIRA.Packets.Dungeon.Battle;

#endregion

namespace BELRIRA.Legacy.Client.Modes.Dungeon
{
    /// <summary>
    ///     This is the primary mode that is operational when the client is
    ///     engaged with a monster battle.
    /// </summary>
    internal class SubmodeCombat : ADungeonSubmode
    {
        #region ========== Class Variables ==========

        /// <summary>
        /// Filled by EventSink_BattleRound and drained by the playback thread; both sides lock on
        /// the queue itself.
        /// </summary>
        private readonly Queue<PacketReader> _RoundPackets;
        private readonly UiViewDungeonCombat _View;
        /// <summary>
        /// True only when the server allows fleeing and this client is party leader; a change from
        /// true to false prints the "enemies block your escape" line.
        /// </summary>
        private bool _FleeAllowed;
        /// <summary>
        /// Stays false until Initialize has wired events and controls; SendStateAck sends nothing
        /// while it is false.
        /// </summary>
        private bool _IsInitialized;
        /// <summary>
        /// Makes the battle announcement and the first enemy portrait appear only on the first
        /// BattleState of this combat.
        /// </summary>
        private bool _HasAnnounced;
        /// <summary>
        /// Set when an ack is sent and cleared by every BattleReady, so at most one
        /// CmsgBattleStateAck goes out between two BattleReady events.
        /// </summary>
        private bool _HasAckedState;
        /// <summary>
        /// Set by SendRoundPlayed and cleared by SendStateAck; while set, Update shows the waiting
        /// prompt once the _SetWaitingForOthers deadline has passed.
        /// </summary>
        private bool _WaitingForEveryone;
        /// <summary>
        /// Null means the local player may act; otherwise this text is shown as the action prompt
        /// in place of the waiting or engaging prompts.
        /// </summary>
        private string _CannotActReason;
        /// <summary>
        /// Own-row tile index 0 to 5 the player wants to move to, or 0xFF for none; sent with every
        /// chosen action and reset to 0xFF on each BattleState.
        /// </summary>
        private byte _DesiredMoveToTile;
        /// <summary>
        /// Team of the local player from the latest BattleState; players on this team go on tiles 6
        /// to 11, all others on 0 to 5.
        /// </summary>
        private byte _MyTeam;
        /// <summary>
        /// Once set by a dungeon death, SendStateAck returns without sending for the rest of this
        /// submode.
        /// </summary>
        private bool _SuppressCombatMessage;
        /// <summary>
        /// Created on the first UpdateMonsters and refilled from the server's list on every
        /// BattleState; GetMobileData and the health updates look monsters up here.
        /// </summary>
        private List<GenericMonster> _MonsterTeam;
        /// <summary>
        /// Non-null while a playback thread is running; EventSink_BattleRound starts a thread only
        /// when it is null, and the thread sets it back to null when it reads RoundEnds.
        /// </summary>
        private Thread _ThreadRoundPacketPlayer;
        /// <summary>
        /// Moment after which Update may show the waiting prompt; SendRoundPlayed sets it one
        /// second ahead.
        /// </summary>
        private DateTime _SetWaitingForOthers;

        /// <summary>
        /// Latest BattleReady entry for the local player, kept so a cancelled target can restore
        /// the right prompt without a new server message.
        /// </summary>
        private BattleReadyData _SavedPlayerBattleReadyState;

        #endregion

        #region ========== Properties ==========

        internal override UiViewDungeon View
        {
            get { return _View; }
        }

        internal byte MyTeam
        {
            get { return _MyTeam; }
        }

        private bool IsCannotActSet
        {
            get { return (_CannotActReason != null); }
        }

        #endregion

        /// <summary>
        /// Builds the combat view and adds it to the user interface at once; events and controls
        /// are not hooked up until Initialize.
        /// </summary>
        internal SubmodeCombat(ModeDungeon parent)
            : base(parent)
        {
            _RoundPackets = new Queue<PacketReader>();
            _HasAnnounced = false;
            _IsInitialized = false;

            _View = CoreBusServices.Get<UserInterface>(true).ChildAdd(
                                new UiViewDungeonCombat(parent.DungeonSendMessage));
        }

        /// <summary>
        /// Order matters: events and controls are set up first, the waiting prompt shown, and only
        /// then is _IsInitialized set, so the SendStateAck at the end is the first call that can
        /// actually send.
        /// </summary>
        internal override void Initialize()
        {
            CoreBusServices.Get<AudioService>(true).PlayRandomCombat();

            // Handle events
            EventSink.Skill += EventSink_Skill;
            EventSink.DungeonRemoveEntityHandler += EventSink_RemoveEntity;
            EventSink.BattleState += EventSink_BattleState;
            EventSink.BattleReady += EventSink_BattleReady;
            EventSink.BattleRound += EventSink_BattleRound;
            EventSink.BattleItemLook += EventSink_BattleItemLook;
            EventSink.BattleItemUse += EventSink_BattleItemUse;
            EventSink.TargetCancelled += EventSink_TargetCancelled;
            EventSink.DungeonDeath += EventSink_DungeonDeath;

            // Load controls
            _View.Combat_LoadControls(UiTile_OnClick, UiFlee_OnClick, CancelTargetAndAllowNewAction);
            SetCombatState_Disabled_WaitingForOthers();

            _IsInitialized = true;
            SendStateAck();
        }

        /// <summary>
        /// Undoes every subscription made in Initialize and puts the pointer back to Standard,
        /// since the waiting states leave it as Waiting; disposing the view also ends the playback
        /// thread loop, which checks IsDisposed.
        /// </summary>
        internal override void Dispose()
        {
            // Unhandle events
            EventSink.Skill -= EventSink_Skill;
            EventSink.DungeonRemoveEntityHandler -= EventSink_RemoveEntity;
            EventSink.BattleState -= EventSink_BattleState;
            EventSink.BattleReady -= EventSink_BattleReady;
            EventSink.BattleRound -= EventSink_BattleRound;
            EventSink.BattleItemLook -= EventSink_BattleItemLook;
            EventSink.BattleItemUse -= EventSink_BattleItemUse;
            EventSink.TargetCancelled -= EventSink_TargetCancelled;
            EventSink.DungeonDeath -= EventSink_DungeonDeath;
            CoreBusServices.Get<IPointerController>(true).SetPointerType(EPointerType.Standard);

            // Dispose controls
            _View.Combat_DisposeControls();
            _View.Dispose();
        }

        /// <summary>
        /// Polls combat keyboard input each frame; after SendRoundPlayed, once one second has
        /// passed and no ack has cleared the flag, it reapplies the waiting prompt on every frame.
        /// </summary>
        internal override void Update(double totalSeconds, double frameSeconds)
        {
            _View.Combat_DoKeyboardInput();

            if ((_WaitingForEveryone) &&
                (DateTime.Now >= _SetWaitingForOthers))
            {
                SetCombatState_Disabled_WaitingForOthers();
            }
        }

        /// <summary>
        /// Looks a serial up first among players in ClientState and then in the monster list,
        /// returning null if neither has it; before the monster list exists, the comparison with a
        /// null count is false, so the loop does not run.
        /// </summary>
        private IMobile GetMobileData(Serial serial)
        {
            GenericPlayer player = CoreBusServices.Get<ClientState>(true)?.GetPlayer(serial);
            if (player != null)
            {
                return player;
            }

            for (int i = 0; i < _MonsterTeam?.Count; i++)
            {
                if (_MonsterTeam[i].Serial == serial)
                {
                    return _MonsterTeam[i];
                }
            }

            return null;
        }

        #region ========== Events: In ==========

        /// <summary>
        /// Asks ClientState whether the local player can use the skill; a help request only prints
        /// the returned message. Self and all-target skills are sent at once with Serial.MinusOne
        /// as target, while single-target kinds register a pending target that a later tile click
        /// turns into an action.
        /// </summary>
        private void EventSink_Skill(int skillID, bool isSpell, bool isHelp)
        {
            bool hasSpell = CoreBusServices.Get<ClientState>(true).GetPlayer().
                                    ClientOnly_CanUseSkill(skillID, isSpell, true,
                                    out ETypeOfTarget type, out string message);

            if (isHelp)
            {
                View.AddMessageTyped(EMessageType.Flavor, message);
                return;
            }

            if (!hasSpell)
            {
                return;
            }

            EBattleActionType actionType = isSpell ? EBattleActionType.UseSpell : EBattleActionType.UseSkill;
            switch (type)
            {
                case ETypeOfTarget.Self:
                case ETypeOfTarget.AllyAll:
                case ETypeOfTarget.EnemyAll:
                    SendAction(actionType, skillID, Serial.MinusOne);
                    break;

                case ETypeOfTarget.AllyOne:
                    _View.AddMessageTyped(EMessageType.Flavor, "Select ally or [Esc] to cancel...");
                    _View.Combat_SetActionPrompt(isSpell ? "Cast Spell On..." : "Use Skill On...");
                    CoreBusServices.Get<ClientState>(true).AddTargetSkillAlly(skillID, isSpell);
                    break;

                case ETypeOfTarget.EnemyOne:
                case ETypeOfTarget.EnemyGroup:
                case ETypeOfTarget.EnemyGroupUndead:
                case ETypeOfTarget.EnemyOneMage:
                    _View.AddMessageTyped(EMessageType.Flavor, "Select enemy or [Esc] to cancel...");
                    _View.Combat_SetActionPrompt(isSpell ? "Cast Spell On..." : "Use Skill On...");
                    // The two flags tell ClientState whether the enemy target must be undead or a
                    // mage, derived from the target kind.
                    CoreBusServices.Get<ClientState>(true).AddTargetSkillEnemy(
                                            skillID, isSpell,
                                            (type == ETypeOfTarget.EnemyGroupUndead),
                                            (type == ETypeOfTarget.EnemyOneMage));
                    break;

                default:
                    _View.AddMessageTyped(EMessageType.Flavor, "You are unsure how to cast that. [Error]");
                    break;
            }
        }

        /// <summary>
        /// Clears the tile of an entity the dungeon removes during combat.
        /// </summary>
        private void EventSink_RemoveEntity(Serial serial)
        {
            _View.Combat_RemoveEntity(serial);
        }

        /// <summary>
        /// Called for each server battle state. The monster list must be replaced before
        /// UpdatePartyCards, because that method resolves monsters through GetMobileData, and the
        /// announcement lists those monster names.
        /// </summary>
        internal void EventSink_BattleState(bool isChampionBattle, BattleStateDataPlayer[] playersStates,
                                            GenericMonster[] enemiesStates)
        {
            _DesiredMoveToTile = 0xFF;
            UpdateMonsters(enemiesStates);
            UpdatePartyCards(playersStates, enemiesStates);

            if (!_HasAnnounced)
            {
                _HasAnnounced = true;
                ShowAnnounceText(isChampionBattle);
                ShowFirstEnemyPortrait(playersStates);
            }

            // After we're done updating
            SendStateAck();
        }

        /// <summary>
        /// Updates every player's shown action; only the local player's entry is saved and decides
        /// whether the action icons are enabled or a cannot-act reason is shown.
        /// </summary>
        private void EventSink_BattleReady(bool fleeAllowed, BattleReadyData[] players)
        {
            // Any 'BattleReady' state means battle ack is false
            _HasAckedState = false;

            if (_FleeAllowed && !fleeAllowed)
            {
                _View.AddMessageTyped(EMessageType.Flavor, "You attempt to flee, but enemies block your escape!");
            }

            // Non-leaders never get the flee option, even when the server allows fleeing.
            _FleeAllowed = (fleeAllowed && CoreBusServices.Get<ClientState>(true).IsPartyLeader);

            // Update the action of every player
            for (int i = 0; i < players.Length; i++)
            {
                _View.Combat_UpdateEntityAction(players[i]);

                if (players[i].Serial == Mode.MySerial)
                {
                    _SavedPlayerBattleReadyState = players[i];
                    SetCombatState_ChooseActionOrWaiting(_SavedPlayerBattleReadyState, false);
                }
            }
        }

        /// <summary>
        /// Locks input with the engaging prompt, closes any open inventory, and silently drops a
        /// pending target without re-enabling actions before handing the packet to the playback
        /// thread.
        /// </summary>
        private void EventSink_BattleRound(PacketReader reader)
        {
            SetCombatState_Disabled_EngagingCombat();

            CoreBusServices.Get<UserInterface>(true).GetControlOrChildMatchingThisType<UiInventory>()?.Dispose();

            CancelTarget(false, false);

            lock (_RoundPackets)
            {
                _RoundPackets.Enqueue(reader);
            }

            // Creates a thread only when none is running; a packet that arrives during playback
            // waits in the queue for the running thread.
            if (_ThreadRoundPacketPlayer == null)
            {
                _ThreadRoundPacketPlayer = new Thread(() => { Thread_PlayRoundPackets(this); });
                // A background thread does not keep the process alive on exit.
                _ThreadRoundPacketPlayer.IsBackground = true;
                _ThreadRoundPacketPlayer.Start();
            }
        }

        /// <summary>
        /// Throws when ClientState has no item with that serial; otherwise prints the item name as
        /// flavor text.
        /// </summary>
        private void EventSink_BattleItemLook(Serial itemSerial)
        {
            GenericItem item = CoreBusServices.Get<ClientState>(true)?.GetItem(itemSerial);
            if (item == null)
            {
                throw new Exception(
                        $"Unkown item in EventSink_BattleItemLook with serial {itemSerial}.");
            }

            _View.AddMessageTyped(EMessageType.Flavor, "You see " + item.Name + ".");
        }

        /// <summary>
        /// Closes the inventory first, then resolves the item's combat skill to pick a target mode
        /// the same way EventSink_Skill does, with the item serial standing in for the skill ID.
        /// </summary>
        private void EventSink_BattleItemUse(Serial itemSerial)
        {
            _View.DismissInventory();
            GenericItem item = CoreBusServices.Get<ClientState>(true)?.GetItem(itemSerial);
            if (item == null)
            {
                _View.AddMessageTyped(
                        EMessageType.Flavor,
                        $"EventSink_BattleItemUse: Unkown item with serial {itemSerial}.");
                return;
            }

            // An item that is not usable in combat or has no usable skill falls through to the
            // error message; a usable item whose target kind matches no case returns without any
            // message.
            if (item.IsUsableInCombat(GameSafe.GameID))
            {
                if (item.TryGetSkillUsable(GameSafe.GameID, out bool hasMinBuild, out ISkillData skillData, out int skillID))
                {
                    switch (skillData.TargetType(skillID))
                    {
                        case ETypeOfTarget.Self:
                        case ETypeOfTarget.AllyAll:
                        case ETypeOfTarget.EnemyAll:
                            // The item serial travels in the int offset field of the action
                            // packet.
                            SendAction(EBattleActionType.UseItem, (int)itemSerial, Serial.MinusOne);
                            break;

                        case ETypeOfTarget.AllyOne:
                            _View.AddMessageTyped(EMessageType.Flavor, "Select ally or [Esc] to cancel...");
                            _View.Combat_SetActionPrompt("Use Item On...");
                            CoreBusServices.Get<ClientState>(true).AddTargetItemAlly(itemSerial);
                            break;

                        case ETypeOfTarget.EnemyOne:
                        case ETypeOfTarget.EnemyGroup:
                        case ETypeOfTarget.EnemyGroupUndead:
                        case ETypeOfTarget.EnemyOneMage:
                            _View.AddMessageTyped(EMessageType.Flavor, "Select enemy or [Esc] to cancel...");
                            _View.Combat_SetActionPrompt("Use Item On...");
                            CoreBusServices.Get<ClientState>(true).AddTargetItemEnemy(itemSerial);
                            break;
                    }

                    return;
                }
            }

            _View.AddMessageTyped(EMessageType.Flavor,
                    "EventSink_BattleItemUse: you are unsure how to use that. [Error]");
        }

        /// <summary>
        /// Restores the prompt from the saved BattleReady entry, so the player can choose again or
        /// sees the reason they cannot act.
        /// </summary>
        private void EventSink_TargetCancelled()
        {
            SetCombatState_ChooseActionOrWaiting(_SavedPlayerBattleReadyState, false);
        }

        private void EventSink_DungeonDeath()
        {
            _SuppressCombatMessage = true;
        }

        /// <summary>
        /// Each guard returns silently: nothing is sent before Initialize, after a dungeon death,
        /// or twice within one ready cycle.
        /// </summary>
        private void SendStateAck()
        {
            if (!_IsInitialized)
                return;

            if (_SuppressCombatMessage)
                return;

            if (_HasAckedState)
                return;

            // Clearing the waiting flag stops Update from reapplying the waiting prompt.
            _WaitingForEveryone = false;
            _HasAckedState = true;
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(
                                    new CmsgBattleStateAck());
        }

        /// <summary>
        /// Clears any pending target and disables the action icons before sending, so the icons
        /// stay off until a later state enables them; the chosen move tile goes with every action.
        /// </summary>
        private void SendAction(EBattleActionType action, int offset, Serial target)
        {
            CoreBusServices.Get<ClientState>(true).ClearTarget();
            _View.DisableActionIcons();

            CoreBusServices.Get<ClientPacketHandlers>(true).Send(
                                    new CmsgBattleChooseAction(action, offset, target, _DesiredMoveToTile));
        }

        /// <summary>
        /// Arms the one-second waiting deadline polled by Update, then tells the server this client
        /// has finished playing the round.
        /// </summary>
        private void SendRoundPlayed()
        {
            _WaitingForEveryone = true;
            _SetWaitingForOthers = DateTime.Now.AddSeconds(1);
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgBattleRoundPlayed());
        }

        /// <summary>
        /// Runs on the background thread. It polls the queue every millisecond and reads each
        /// packet as a series of one-byte codes, each followed by a payload that its Read helper
        /// must consume in full so the next code lines up. RoundEnds ends the thread at once,
        /// ignoring any bytes after it, and clears the thread field so the next round starts a new
        /// thread; an unknown code throws on this thread.
        /// </summary>
        private void Thread_PlayRoundPackets(SubmodeCombat mode)
        {
            do
            {
                PacketReader packet = null;
                lock (_RoundPackets)
                {
                    if (_RoundPackets.Count > 0)
                    {
                        packet = _RoundPackets.Dequeue();
                    }
                }

                if (packet == null)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // Keeps reading codes until the reader index reaches the packet length or the view
                // is disposed.
                while (packet.Index < packet.Length)
                {
                    EBattleActionCodes code = (EBattleActionCodes)packet.ReadByte();
                    switch (code)
                    {
                        case EBattleActionCodes.RoundEnds:
                            ReadRoundEnds();
                            _ThreadRoundPacketPlayer = null;
                            return;

                        case EBattleActionCodes.HealthUpdate:
                            ReadHealthUpdate(packet);
                            break;

                        case EBattleActionCodes.Message:
                            ReadMessage(packet);
                            break;

                        case EBattleActionCodes.Pause:
                            ReadPause(packet);
                            break;

                        case EBattleActionCodes.Sound:
                            ReadSound(packet);
                            break;

                        case EBattleActionCodes.Particle:
                            ReadParticle(packet);
                            break;

                        case EBattleActionCodes.FloatingText:
                            ReadFloatingText(packet);
                            break;

                        case EBattleActionCodes.HighlightActiveMobile:
                            ReadHighlightActiveMobile(packet);
                            break;

                        default:
                            throw new Exception(
                                    $"Unkown event type in EventSink_BattleRound: index {code} is unrecognized.");
                    }

                    // Stops decoding the current packet once the view is gone; the outer loop then
                    // ends as well.
                    if (mode._View.IsDisposed)
                        break;
                }
            }
            while (!mode._View.IsDisposed);
        }

        /// <summary>
        /// Sleeps in 1 ms steps until no floating text or particle control is left, so effects
        /// finish before the server is told the round was played.
        /// </summary>
        private void ReadRoundEnds()
        {
            UserInterface ui = CoreBusServices.Get<UserInterface>(true);
            while (ui.GetControlByType(typeof(UiDungeonFloatingText)) != null ||
                   ui.GetControlByType(typeof(UiDungeonParticle)) != null)
            {
                Thread.Sleep(1);
            }

            _View.Combat_ClearHighlights();
            SendRoundPlayed();
        }


        /// <summary>
        /// Payload is an int serial, a ushort count and a ushort health percent. For a player the
        /// count becomes current health, and a dead local player gets the "You are Dead!" reason;
        /// for a monster the count and percent are both applied. Both lookups run, so a serial is
        /// checked against players and monsters alike.
        /// </summary>
        private void ReadHealthUpdate(PacketReader reader)
        {
            Serial serial = (Serial)reader.ReadInt();
            ushort count = reader.ReadUShort();
            ushort healthAsPercent = reader.ReadUShort();


            // Check if it is a player
            GenericPlayer player = CoreBusServices.Get<ClientState>(false)?.GetPlayer(serial);
            if (player != null)
            {
                player.HealthCurrent = count;
                _View.Combat_UpdateTileAsPlayer(player);

                if (player.Serial == CoreBusServices.Get<ClientState>(true)?.PlayerSerial &&
                    player.IsDead)
                {
                    SetCannotActReason("You are Dead!");
                }
            }

            // Check if it is a monster
            GenericMonster monster = _MonsterTeam.Where(d => d.Serial == serial).FirstOrDefault();
            if (monster != null)
            {
                monster.SetCount(count);
                monster.BattleHealthAsPercent = healthAsPercent;
                _View.Combat_UpdateTileAsMonster(monster);
            }
        }

        /// <summary>
        /// Payload is a message type byte, a routing byte and one or more ASCII strings whose
        /// layout depends on the routing. Every message is followed by a 500 ms pause on the
        /// playback thread.
        /// </summary>
        private void ReadMessage(PacketReader reader)
        {
            EMessageType msgType = (EMessageType)reader.ReadByte();
            EBattleActionMsgTypes actionType = (EBattleActionMsgTypes)reader.ReadByte();

            switch (actionType)
            {
                case EBattleActionMsgTypes.All:
                {
                    string message = reader.ReadAsciiPrefix();
                    _View.AddMessageTyped(msgType, message);
                    break;
                }

                // One addressed serial with its own text plus a text for everyone else; if
                // serialOne is the local player they see messageOne, all others see messageAll.
                case EBattleActionMsgTypes.Selective:
                {
                    Serial serialOne = (Serial)reader.ReadInt();
                    string messageOne = reader.ReadAsciiPrefix();
                    string messageAll = reader.ReadAsciiPrefix();

                    if (serialOne == Mode.MySerial)
                        _View.AddMessageTyped(msgType, messageOne);
                    else
                        _View.AddMessageTyped(msgType, messageAll);
                    break;
                }

                // Checked in order: the first serial's text wins, then the second's, and everyone
                // else sees messageAll.
                case EBattleActionMsgTypes.SelectiveTwo:
                {
                    Serial serialOne = (Serial)reader.ReadInt();
                    string messageOne = reader.ReadAsciiPrefix();
                    Serial serialTwo = (Serial)reader.ReadInt();
                    string messageTwo = reader.ReadAsciiPrefix();
                    string messageAll = reader.ReadAsciiPrefix();

                    if (serialOne == Mode.MySerial)
                        _View.AddMessageTyped(msgType, messageOne);
                    else if (serialTwo == Mode.MySerial)
                        _View.AddMessageTyped(msgType, messageTwo);
                    else
                        _View.AddMessageTyped(msgType, messageAll);

                    break;
                }

                // Only the addressed player sees the text; for everyone else it is read and
                // skipped.
                case EBattleActionMsgTypes.Single:
                {
                    Serial serialOne = (Serial)reader.ReadInt();
                    string messageOne = reader.ReadAsciiPrefix();
                    if (serialOne == Mode.MySerial)
                        _View.AddMessageTyped(msgType, messageOne);
                    break;
                }

                default:
                    throw new Exception(
                            $"Unkown action message type in ReadMessage: index {actionType} is unrecognized.");
            }

            DoPause(500);
        }

        /// <summary>
        /// Payload is a ushort, so one pause lasts at most 65535 ms.
        /// </summary>
        private void ReadPause(PacketReader reader)
        {
            ushort ms = reader.ReadUShort();
            DoPause(ms);
        }

        /// <summary>
        /// Blocks only the calling thread, which during round playback is the background player
        /// thread.
        /// </summary>
        private void DoPause(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// The sound ID is read as a 7-bit encoded integer.
        /// </summary>
        private void ReadSound(PacketReader reader)
        {
            ELegacySound sound = (ELegacySound)reader.Read7BitInt();
            CoreBusServices.Get<AudioService>(true).PlaySoundEffect(sound);
        }

        /// <summary>
        /// Payload is an int particle ID followed by an int target serial.
        /// </summary>
        private void ReadParticle(PacketReader reader)
        {
            EBattleParticle particle = (EBattleParticle)reader.ReadInt();
            Serial target = (Serial)reader.ReadInt();

            _View.Combat_ShowParticle(target, particle);
        }

        /// <summary>
        /// Payload is a color byte, an int target serial and an ASCII string; the text is placed on
        /// the tile holding that serial.
        /// </summary>
        private void ReadFloatingText(PacketReader reader)
        {
            EBattleTextColor color = (EBattleTextColor)reader.ReadByte();
            Serial target = (Serial)reader.ReadInt();
            string text = reader.ReadAsciiPrefix();

            UiDungeonFloatingText.Create(
                    _View.Combat_GetTileBySerial(target),
                    color, text);
        }

        /// <summary>
        /// Marks the tile of the mobile currently acting; ReadRoundEnds clears these highlights.
        /// </summary>
        private void ReadHighlightActiveMobile(PacketReader reader)
        {
            Serial target = (Serial)reader.ReadInt();
            _View.Combat_HighlightActiveTile(target);
        }

        #endregion

        #region ========== Events: Out ==========

        /// <summary>
        /// A champion battle gets only its own line. Otherwise the names are joined with commas and
        /// a final period, so monsters A and B give "You encounter A, B."; with no monsters the
        /// line is "You encounter " with no period.
        /// </summary>
        private void ShowAnnounceText(bool isChampionBattle)
        {
            if (isChampionBattle)
            {
                _View.AddMessageTyped(EMessageType.Flavor, "A champion battle begins!");
                return;
            }
            else
            {
                _View.AddMessageTyped(
                                EMessageType.Combat_Harmful,
                                "A battle is joined!");
            }

            StringBuilder enemies = new StringBuilder();
            enemies.Append("You encounter ");
            for (int i = 0; i < _MonsterTeam.Count; i++)
            {
                enemies.Append($"{(_MonsterTeam[i].Name ?? "")}");
                if (i < _MonsterTeam.Count - 1)
                {
                    enemies.Append(", ");
                }
                else
                {
                    enemies.Append(".");
                }
            }
            _View.AddMessageTyped(EMessageType.Flavor, enemies.ToString());
        }

        /// <summary>
        /// Replaces the list contents with the server's array, keeping the same list object once it
        /// exists.
        /// </summary>
        private void UpdateMonsters(GenericMonster[] enemyData)
        {
            if (_MonsterTeam == null)
            {
                _MonsterTeam = new List<GenericMonster>();
            }

            _MonsterTeam.Clear();
            for (int i = 0; i < enemyData.Length; i++)
            {
                _MonsterTeam.Add(enemyData[i]);
            }
        }

        /// <summary>
        /// Rebuilds the grid from empty on every state. The local player's entry sets _MyTeam, and
        /// players go on tile 6 plus their tile on that team, else on their tile: own-team tile 2
        /// gives 8 and opposing tile 2 gives 2. Monsters use BattleTile as given, and those with a
        /// count of zero or less are removed.
        /// </summary>
        internal void UpdatePartyCards(BattleStateDataPlayer[] playersStates,
                                       GenericMonster[] enemiesStates)
        {
            _View.Combat_SetAllTilesEmpty();

            BattleStateDataPlayer playerData = playersStates
                .Where(d => d.Serial == CoreBusServices.Get<ClientState>(true)?.PlayerSerial)
                .FirstOrDefault();
            _MyTeam = playerData.Team;

            // Players
            foreach (BattleStateDataPlayer partyData in playersStates)
            {
                // Players not known to ClientState are skipped.
                if (!(GetMobileData(partyData.Serial) is GenericPlayer player))
                    continue;

                int tileID = ((partyData.Team == _MyTeam) ? 6 : 0) + partyData.Tile;
                _View.Combat_SetTilePlayer(tileID, player, partyData.Team);
            }

            // Monsters
            foreach (GenericMonster enemyData in enemiesStates)
            {
                if (!(GetMobileData(enemyData.Serial) is GenericMonster monster))
                    continue;

                if (monster.Count <= 0)
                {
                    _View.Combat_RemoveEntity(monster.Serial);
                    continue;
                }

                int tileID = enemyData.BattleTile;
                _View.Combat_SetTileMonster(tileID, monster);
            }
        }

        /// <summary>
        /// Shows the first monster that is not dead; if there is none, the first player on another
        /// team is shown instead.
        /// </summary>
        private void ShowFirstEnemyPortrait(BattleStateDataPlayer[] playersStates)
        {
            foreach (GenericMonster enemy in _MonsterTeam)
            {
                if (!enemy.IsDead)
                {
                    _View.ShowPortrait(enemy.Serial, enemy.Appearance, enemy.Name,
                            enemy);
                    return;
                }
            }

            foreach (BattleStateDataPlayer player in playersStates)
            {
                if (player.Team != _MyTeam)
                {
                    YsAppearanceData graphics = new YsAppearanceData(
                            CoreBusServices.Get<ClientState>(true).GetPlayer(player.Serial) as YsPlayer);

                    _View.ShowPortrait(player.Serial, graphics);
                    return;
                }
            }
        }

        #endregion

        #region ========== Events: UI ==========


        /// <summary>
        /// Handler given to the view, used to cancel targeting; it prints a message and lets the
        /// player choose again.
        /// </summary>
        private void CancelTargetAndAllowNewAction()
        {
            CancelTarget(true, true);
        }

        /// <summary>
        /// Prints the cancel message only when a target was pending; the action state is re-enabled
        /// whenever allowNewAction is true, whether or not a target existed.
        /// </summary>
        private void CancelTarget(bool showMessageOnCancel, bool allowNewAction)
        {
            ClientState game = CoreBusServices.Get<ClientState>(true);
            if (game.HasTarget)
            {
                if (showMessageOnCancel)
                {
                    _View.AddMessageTyped(EMessageType.Flavor,
                            "You cancel the target attempt.");
                }

                game.ClearTarget();
            }

            if (allowNewAction)
            {
                SetCombatState_Enabled_ChooseYourAction();
            }
        }

        /// <summary>
        /// Flee carries no offset and a serial of 0 as target.
        /// </summary>
        private void UiFlee_OnClick()
        {
            SendAction(EBattleActionType.Flee, 0, (Serial)0);
        }

        /// <summary>
        /// Negative IDs are clicks on empty tiles: only own-side tiles 6 and up count, mapped to
        /// row index 0 to 5. Clicking -8 with no move chosen stores 2 and marks tile 8; clicking -8
        /// again unmarks tile 8 and resets to 0xFF; clicking -9 instead unmarks 8 and marks 9.
        /// Positive IDs are treated as mobile serials.
        /// </summary>
        private void UiTile_OnClick(int tileID, int tileTeam)
        {
            ClientState game = CoreBusServices.Get<ClientState>(true);

            // Placing or unplacing an icon representing your next move
            if (tileID < 0)
            {
                int tile = -tileID;
                if (tile >= 6)
                {
                    tile -= 6;

                    // If a tile was already chosen, we want to deselect the old one.
                    if (_DesiredMoveToTile != 0xFF)
                    {
                        // Unmarks the old tile first, so at most one move tile is shown marked.
                        _View.Combat_SetTileEmpty(_DesiredMoveToTile + 6, false);
                    }

                    // If the chosen tile was clicked again, unselect it
                    if (tile == _DesiredMoveToTile)
                    {
                        _DesiredMoveToTile = 0xFF;
                    }
                    // Otherwise, select our new tile
                    else
                    {
                        _DesiredMoveToTile = (byte)tile;
                        _View.Combat_SetTileEmpty(_DesiredMoveToTile + 6, true);
                    }
                }

                return;
            }

            IMobile mobile = GetMobileData((Serial)tileID);
            if (mobile is GenericMonster)
            {
                GenericMonster monster = _MonsterTeam
                            .Where(d => (d?.Serial == mobile.Serial))
                            .FirstOrDefault();
                _View.ShowPortrait(mobile.Serial, monster?.Appearance,
                        monster?.Name, null);
                _View.ShowPortrait(monster.Serial, monster.Appearance, monster.Name,
                        monster);

                UiTileEnemy_OnClick(mobile);
            }
            else if (mobile is GenericPlayer)
            {
                // Players on another team are handled like enemies, with their portrait built from
                // player appearance data.
                if (tileTeam == MyTeam)
                {
                    UiTilePlayer_OnClick(mobile);
                }
                else
                {
                    YsAppearanceData graphics = new YsAppearanceData(
                            game.GetPlayer(mobile.Serial) as YsPlayer);
                    _View.ShowPortrait(mobile.Serial, graphics);

                    UiTileEnemy_OnClick(mobile);
                }
            }
        }

        /// <summary>
        /// With no pending target the click opens the character sheet; otherwise ally-targeted
        /// skills and items are sent against this player, and enemy-only targets are cancelled with
        /// a message.
        /// </summary>
        private void UiTilePlayer_OnClick(IMobile player)
        {
            ClientState game = CoreBusServices.Get<ClientState>(true);
            if (!game.HasTarget)
            {
                UiCharacterSheet_Open(player.Serial);
                return;
            }

            switch (game.TargetType)
            {
                case ETargetType.PhysicalAttack:
                case ETargetType.UseSkillEnemy:
                case ETargetType.UseItemEnemy:
                    _View.AddMessageTyped(EMessageType.Flavor,
                            "You can only do that to an enemy.");
                    game.ClearTarget();
                    SetCombatState_Enabled_ChooseYourAction();
                    return;

                case ETargetType.UseSkillAlly:
                    EBattleActionType actionType2 = game.TargetSkillIsSpell
                            ? EBattleActionType.UseSpell : EBattleActionType.UseSkill;
                    SendAction(actionType2, game.TargetSkillID, player.Serial);
                    break;

                case ETargetType.UseItemAlly:
                    SendAction(EBattleActionType.UseItem,
                            game.TargetItemSerial, player.Serial);
                    break;
            }
        }

        /// <summary>
        /// With no pending target the click opens the character sheet; otherwise the sound plays
        /// and the pending attack, skill or item is sent against this enemy, while ally-only
        /// targets are cancelled.
        /// </summary>
        private void UiTileEnemy_OnClick(IMobile enemy)
        {
            ClientState game = CoreBusServices.Get<ClientState>(true);
            if (!game.HasTarget)
            {
                UiCharacterSheet_Open(enemy.Serial);
                return;
            }

            CoreBusServices.Get<AudioService>(true).PlaySoundEffect(ELegacySound.UI_Button_No);
            switch (game.TargetType)
            {
                case ETargetType.PhysicalAttack:
                    SendAction(EBattleActionType.PhysicalAttack, 0, enemy.Serial);
                    break;

                case ETargetType.UseSkillEnemy:
                    EBattleActionType actionType = game.TargetSkillIsSpell
                            ? EBattleActionType.UseSpell : EBattleActionType.UseSkill;
                    SendAction(actionType, game.TargetSkillID, enemy.Serial);
                    break;

                case ETargetType.UseItemEnemy:
                    SendAction(EBattleActionType.UseItem,
                            game.TargetItemSerial, enemy.Serial);
                    break;

                case ETargetType.UseSkillAlly:
                case ETargetType.UseItemAlly:
                    _View.AddMessageTyped(EMessageType.Flavor,
                            "You can only do that to an ally.");
                    SetCombatState_Enabled_ChooseYourAction();
                    game.ClearTarget();
                    return;
            }
        }

        /// <summary>
        /// The sheet is built lazily inside the toggle callback, which returns null when the serial
        /// is not a known player.
        /// </summary>
        private void UiCharacterSheet_Open(Serial serial)
        {
            ClientState world = CoreBusServices.Get<ClientState>(true);

            _View.ToggleWindow(
                    typeof(UiDungeonCharacterSheet),
                    () =>
                    {
                        GenericPlayer player = world.GetPlayer(serial);
                        if (player == null)
                            return null;
                        return _View.ShowCharacterSheet(player, UiCharacterSheet_OnClose);
                    }, true, true, false, false);
        }

        /// <summary>
        /// Closing the sheet re-enables action choice.
        /// </summary>
        private void UiCharacterSheet_OnClose(AControl c)
        {
            _View.ToggleWindow(typeof(UiDungeonCharacterSheet), null, false, true, false, true);
            SetCombatState_Enabled_ChooseYourAction();
        }

        #endregion

        #region ========== UI Status Update ==========

        /// <summary>
        /// Stores the reason, shows it as the prompt and disables the icons; it stays until
        /// ClearCannotActReason.
        /// </summary>
        private void SetCannotActReason(string stateReason)
        {
            _CannotActReason = stateReason;
            _View.Combat_SetActionPrompt(_CannotActReason);
            _View.DisableActionIcons();
        }

        private void ClearCannotActReason()
        {
            _CannotActReason = null;
        }

        /// <summary>
        /// Sets the waiting pointer and disables the icons; a cannot-act reason is shown instead of
        /// the waiting text.
        /// </summary>
        private void SetCombatState_Disabled_WaitingForOthers()
        {
            CoreBusServices.Get<IPointerController>(true).SetPointerType(EPointerType.Waiting);

            if (IsCannotActSet)
            {
                _View.Combat_SetActionPrompt(_CannotActReason);
            }
            else
            {
                _View.Combat_SetActionPrompt("Waiting For Others...");
            }

            _View.DisableActionIcons();
        }

        /// <summary>
        /// Same as the waiting state but with the engaging prompt; used when a round begins
        /// playing.
        /// </summary>
        private void SetCombatState_Disabled_EngagingCombat()
        {
            CoreBusServices.Get<IPointerController>(true).SetPointerType(EPointerType.Waiting);

            if (IsCannotActSet)
            {
                _View.Combat_SetActionPrompt(_CannotActReason);
            }
            else
            {
                _View.Combat_SetActionPrompt("Engaging Combat!");
            }

            _View.DisableActionIcons();
        }

        /// <summary>
        /// The only place that enables the action icons and restores the standard pointer.
        /// </summary>
        private void SetCombatState_Enabled_ChooseYourAction()
        {
            CoreBusServices.Get<IPointerController>(true).SetPointerType(EPointerType.Standard);
            _View.Combat_SetActionPrompt("Choose Your Action!");
            _View.EnableActionIcons();
        }

        /// <summary>
        /// Checks in priority order: dead, already ready, controlled (0x10), petrified (0x04),
        /// incapacitated (0x02), each ending the method. When all pass, actions are enabled only
        /// when no target is pending and either the view is hi-res or neither the skill menu nor
        /// the inventory is open; otherwise the current prompt is left unchanged.
        /// </summary>
        private void SetCombatState_ChooseActionOrWaiting(BattleReadyData myBattleReadData,
                                                          bool forceWaiting)
        {
            ClientState game = CoreBusServices.Get<ClientState>(true);

            // Know if you are dead first
            if (game.GetPlayer().IsDead)
            {
                SetCannotActReason("You are Dead!");
                return;
            }

            // Then know if you're set for battle
            if (myBattleReadData.IsReady)
            {
                ClearCannotActReason();
                SetCombatState_Disabled_WaitingForOthers();
                _View.DisableActionIcons();
                return;
            }

            // Being controlled takes priority over other player states
            if ((myBattleReadData.StateFlags & 0x10) != 0)
            {
                SetCannotActReason("Controlled!");
                return;
            }

            // Petrify is more restrictive than incapacitate
            if ((myBattleReadData.StateFlags & 0x04) != 0)
            {
                SetCannotActReason("Petrified!");
                return;
            }

            if ((myBattleReadData.StateFlags & 0x02) != 0)
            {
                SetCannotActReason("Incapacitated!");
                return;
            }

            // You're clear to prepare
            ClearCannotActReason();
            UserInterface ui = CoreBusServices.Get<UserInterface>(true);
            if ((!game.HasTarget) &&
                (View.IsHiRes ||
                 ((ui.GetControlOrChildMatchingThisType<UiDungeonSkillMenu>() == null) &&
                  (ui.GetControlOrChildMatchingThisType<UiInventory>() == null))))
            {
                SetCombatState_Enabled_ChooseYourAction();
                // Flee is shown only when _FleeAllowed is set, that is for the party leader when
                // the server allows it.
                _View.Combat_SetFleeEnabled(_FleeAllowed);
                return;
            }
        }

        #endregion
    }
}
