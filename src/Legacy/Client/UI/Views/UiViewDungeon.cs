/*
 * Abstract base screen for the dungeon view. It builds the point-of-view panel, the chat history
 * list and the chat entry, and lays them out for hi-res or lo-res. It also tracks the windows it
 * opens. Chat state is restored from the client chat cache in Initialize, once both chat controls
 * exist, and saved in Dispose before base disposal. Each Update polls the cache for new messages
 * and rebuilds the entry control when the modal chat setting flips. Windows opened through
 * ToggleWindow are recorded in _OpenWindows. Map diffs and map-change fades are routed into the
 * POV control, and portraits requested before initialization are queued until Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.Data;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Dungeon;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets.Dungeon;
using ChatUtility = BELRIRA.Legacy.Systems.Chat.ChatUtility;

namespace BELRIRA.Legacy.Client.UI.Views
{
    internal abstract class UiViewDungeon : UiAScreen
    {
        /// <summary>
        /// Viewport control; portraits and the map-change fade are parented to it, so their
        /// coordinates are relative to it.
        /// </summary>
        protected UiDungeonPOV _ControlPOV;
        /// <summary>
        /// Not assigned in this class; EnableActionIcons and DisableActionIcons index it directly,
        /// so it must be set before either runs.
        /// </summary>
        protected Icon[] _ControlActionBtns;
        protected UiListText _ControlChatHistory;
        protected AControl _ControlPortrait;
        /// <summary>
        /// At most one live trash popup is kept; a disposed one is replaced on the next
        /// ShowTrashPopup.
        /// </summary>
        private AControl _TrashWindow;
        /// <summary>
        /// Holds either a Frame placeholder with a hint label (modal chat) or the persistent chat
        /// entry itself (non-modal chat), depending on Settings.DungeonChatModal when it was built.
        /// </summary>
        private AControl _ControlChatNonModal;
        /// <summary>
        /// Kept in opening order; in hi-res, index 0 is the window drawn at x 6 and index 1 the one
        /// at x 183.
        /// </summary>
        private List<AControl> _OpenWindows = new List<AControl>();
        /// <summary>
        /// Token registered with the UserInterface while input is blocked; null when no blocker
        /// from this screen is active.
        /// </summary>
        private object _InputBlocker;
        private readonly UiTextEntryChat.SendMessageHandler _OnSendMessage;
        /// <summary>
        /// Last seen value of the modal chat setting, compared each Update to detect a change.
        /// </summary>
        private bool _SavedSettingDungeonChatModal;
        /// <summary>
        /// Portrait requested before initialization; Initialize shows it and clears this.
        /// </summary>
        private AControl _QueuedPortrait;

        /// <summary>
        /// Subclasses may override the hi-res POV width; lo-res always uses the fixed base width.
        /// </summary>
        protected virtual int HiResPOVWidth => YsMainFrameWidthHiRes;


        /// <summary>
        /// Looks through the whole UI tree, not _OpenWindows, so a map or character sheet opened by
        /// other means also counts.
        /// </summary>
        protected bool IsWindowOpen => CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiDungeonMapSheet>() != null 
            || CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiDungeonCharacterSheet>() != null;

        // open windows that block movement in hi res, all windows in lo res
        protected bool IsUiBlocked(bool allowWindowChange = false, bool allowCarryingItem = false) =>
            (allowWindowChange == false
                && (IsBlockingInventoryWindowOpen || IsWindowOpen)
            || (IsCarryingItem && allowCarryingItem == false));

        // inventory windows that block movement/actions (loot or container)
        protected bool IsBlockingInventoryWindowOpen => _OpenWindows.Where(d =>
                d.GetType() == typeof(UiInventory) && !d.IsDisposed && ((UiInventory) d).IsLootWindow)
            .Any();

        /// <summary>
        /// Unlike IsUiBlocked, this also counts any modal control and ignores map and character
        /// sheets.
        /// </summary>
        protected bool IsMovementBlocked => CoreBusServices.Get<UserInterface>().IsModalControlOpen || IsBlockingInventoryWindowOpen || IsCarryingItem;

        /// <summary>
        /// Only true in modal chat mode with an entry control present; in non-modal mode it stays
        /// false even while the persistent entry is shown.
        /// </summary>
        protected bool IsChatOpen => Settings.DungeonChatModal && CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiTextEntryChat>() != null;

        /// <summary>
        /// False when no ClientState service is registered.
        /// </summary>
        protected bool IsCarryingItem => CoreBusServices.Get<ClientState>()?.PickedUpItem != null;

        /// <summary>
        /// Captures the modal chat setting so the first Update does not rebuild the entry; the send
        /// handler is handed to every chat entry this screen creates.
        /// </summary>
        internal UiViewDungeon(UiTextEntryChat.SendMessageHandler onSendMessage) : base(null, null, 1)
        {
            _SavedSettingDungeonChatModal = Settings.DungeonChatModal;
            _OnSendMessage = onSendMessage;
        }

        internal override void Initialize()
        {
            base.Initialize();

            InitializePOV();
            InitializeChatHistoryControl();
            InitializeChatEntryControl();

            // Loading chat history must occur after both chat controls are created above.
            CoreBusServices.Get<ClientState>()?.ChatCache.RestoreChatState(_ControlChatHistory, GetChatEntry);

            // A portrait queued by ShowPortrait before initialization is shown now that
            // _ControlPOV exists.
            if (_QueuedPortrait != null)
            {
                ShowPortrait(_QueuedPortrait);
                _QueuedPortrait = null;
            }
        }

        internal override void Dispose()
        {
            // Must occur before chat is disposed or lost below.
            CoreBusServices.Get<ClientState>()?.ChatCache.SaveChatState(_ControlChatHistory, GetChatEntry);

            // Clears any blocker left from a map change whose fade has not yet completed.
            RemoveUiInputBlocker();

            base.Dispose();
        }

        /// <summary>
        /// In hi-res, a window of the same type already in the list is closed and nothing opens,
        /// which makes this a toggle. Otherwise the open is refused when a target exists and
        /// clearTarget is false, or when the player is dead and allowDead is false. Other windows
        /// are then closed, and the window from windowAction is added and placed.
        /// </summary>
        internal void ToggleWindow(
            Type windowType,
            Func<AControl> windowAction = null,
            bool allowCarryingItem = false,
            bool allowDead = true,
            bool clearTarget = false,
            bool checkTarget = true)
        {
            // close dupes
            if (IsHiRes)
            {
                int index = -1;
                for (int i = 0; i < _OpenWindows.Count(); i++)
                {
                    if (_OpenWindows[i].GetType() == windowType)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    var window = _OpenWindows[index];
                    _OpenWindows.RemoveAt(index);
                    window.Dispose();

                    // need to re-position second window since it is used only when at least one other is opened.
                    if (index == 0 && _OpenWindows.Count() == 1)
                    {
                        // Example: windows A at x 6 and B at x 183; closing A leaves B alone in
                        // the list, so B moves to x 6.
                        _OpenWindows[0].Position = new Point(6, _OpenWindows[0].Position.Y);
                    }

                    return;
                }
            }

            // A null action means close-only; the OnClose handlers below call it this way.
            if (windowAction == null)
            {
                return;
            }

            var state = CoreBusServices.Get<ClientState>();

            if (checkTarget && state.HasTarget)
            {
                if (clearTarget)
                {
                    // With clearTarget the target is dropped so the window can open; without it an
                    // existing target cancels the open.
                    state.ClearTarget();
                }
                else
                {
                    return;
                }
            }

            if (!allowDead && CoreBusServices.Get<ClientState>().GetPlayer().IsDead)
            {
                return;
            }

            if (IsUiBlocked(true, true))
            {
                return;
            }

            // close other window(s), if open
            if (IsHiRes)
            {
                // The loop only ends once the entry at index 1 leaves the list; the OnClose
                // handlers below remove entries by calling ToggleWindow with the window's type.
                while (_OpenWindows.Count() > 1)
                {
                    _OpenWindows[1].Dispose();
                }
            }
            else
            {
                // Lo-res shows a single window, so every known window type is closed before
                // opening another.
                CloseOpenWindows_LoResOnly();
            }

            // open window if we did not close one
            var window2 = windowAction?.Invoke();
            if (window2 == null)
            {
                return;
            }

            _OpenWindows.Add(window2);

            if (IsHiRes)
            {
                // The first open window sits at x 6 and a second at x 183, keeping the Y the
                // control was created with.
                window2.Position = new Point(_OpenWindows.Count() == 1 ? 6 : 183, window2.Position.Y);
            }
        }

        /// <summary>
        /// Matches the exact type only, so subclasses of T are not returned; disposed entries still
        /// in the list are skipped.
        /// </summary>
        protected T GetWindow<T>() where T : AControl
        {
            for (var i = 0; i < _OpenWindows.Count(); i++)
            {
                if (_OpenWindows[i].GetType() == typeof(T) && !_OpenWindows[i].IsDisposed)
                {
                    return _OpenWindows[i] as T;
                }
            }

            return null;
        }

        protected void CloseAllWindows()
        {
            // starting from the end.
            // the list is being updated so indexes might not match.
            for (var i = _OpenWindows.Count() - 1; i >= 0; i--)
            {
                // Disposing may trigger an OnClose handler that already removes the entry through
                // ToggleWindow, so the count is checked before RemoveAt. Example: with two
                // windows, i is 1; if disposal removed it, Count is 1 and RemoveAt is skipped.
                _OpenWindows[i]?.Dispose();

                if (_OpenWindows.Count() > i)
                {
                    _OpenWindows.RemoveAt(i);
                }
            }
        }

        internal void ShowTrashPopup()
        {
            // Repeated calls while a popup is alive do nothing, so popups never stack.
            if (_TrashWindow == null || _TrashWindow.IsDisposed)
            {
                _TrashWindow = UserInterface.ChildAdd(350, 198, new UiDungeonTrashPopUp());
            }
        }

        internal void HideTrashPopup()
        {
            _TrashWindow?.Dispose();
            _TrashWindow = null;
        }

        internal void ToggleSpeedrunClock()
        {
            var state = CoreBusServices.Get<ClientState>();
            // The toggle is refused unless the player is eligible in either single or multi
            // player.
            if (state.IsSpeedRunEligibleSP || state.IsSpeedRunEligibleMP)
            {
                Settings.ShowSpeedRunClock = !Settings.ShowSpeedRunClock;
                if (Settings.ShowSpeedRunClock)
                {
                    AddMessageTyped(EMessageType.System_NotPersistedBetweenModes, "Speed run clock is visible.");

                    // The timer icon is added only when absent, so turning the clock on again does
                    // not duplicate it.
                    if (UserInterface.GetControlByType(typeof(UiTimerIcon)) == null)
                    {
                        UserInterface.ChildAdd(new UiTimerIcon());
                    }
                }
                else
                {
                    AddMessageTyped(EMessageType.System_NotPersistedBetweenModes, "Speed run clock is hidden.");
                    UserInterface.GetControlByType(typeof(UiTimerIcon))?.Dispose();
                }
            }
            else
            {
                AddMessageTyped(EMessageType.System_NotPersistedBetweenModes, "You are not eligible for speed runs.");
            }
        }

        #region Initialization

        private void InitializePOV()
        {
            // The base size is passed to the POV in both modes alongside the actual size; lo-res
            // uses it as the actual size too.
            const int baseWidth = 184;
            const int baseHeight = 116;
            int width = IsHiRes ? HiResPOVWidth : baseWidth;
            int height = IsHiRes ? 240 : baseHeight;
            int x = IsHiRes ? 0 : 3; // hi=>0, lo=>3
            int y = IsHiRes ? 0 : 3; // hi=>0, lo=>3

            _ControlPOV = ChildAdd(x, y, new UiDungeonPOV(width, height, baseWidth, baseHeight, IsHiRes));
        }

        private void InitializeChatHistoryControl()
        {
            int width = IsHiRes ? 302 : 184;
            int height = IsHiRes ? 100 : 65;
            int x = IsHiRes ? 2 : 3;
            // In hi-res, the history sits above the 14-pixel entry row with a 3-pixel gap: with a
            // screen Height of 240 that is 240 - 100 - 14 - 3 = 123.
            int y = IsHiRes ? Height - height - 14 - 3 : 122;

            _ControlChatHistory = ChildAdd(x, y, new UiListText(width, height, true, Colors.Blackish)
            {
                BackdropHue = new Color(240, 240, 240, 196)
            });

            // Tab switches are routed through ChatUtility with GetChatEntry, so the active entry
            // follows the selected tab.
            _ControlChatHistory.SetTabs(_ControlChatHistory, Colors.EdgeBlack, ChatHistory_OnSwitchTab, ChatTabSets.DungeonSet);
        }

        /// <summary>
        /// Update calls this again when the modal setting changes; any previous placeholder or
        /// entry is disposed first, so only one exists.
        /// </summary>
        private void InitializeChatEntryControl()
        {
            int width = IsHiRes ? 304 : 186;
            int height = IsHiRes ? 14 : 11;
            int x = IsHiRes ? 1 : 2;
            // The entry row is anchored 1 pixel above the bottom in hi-res and at a fixed y of 189
            // in lo-res.
            int y = IsHiRes ? Height - height - 1 : 189;

            if (_ControlChatNonModal != null)
            {
                _ControlChatNonModal.Dispose();
                _ControlChatNonModal = null;
            }

            if (Settings.DungeonChatModal)
            {
                _ControlChatNonModal = ChildAdd(x, y, new Frame(width, height)
                {
                    HueEdge = Colors.EdgeBlack,
                    HueFill = Colors.GreyLighter
                });

                // In modal mode only a hint label is shown; the real entry is attached later by
                // GetChatEntry.
                _ControlChatNonModal.ChildAdd(3, 2, new Label(_ControlChatNonModal.Width - 3, height - 2, Html.Build(Html.Emphasis, Html.Span(Colors.Color444), 211.Localize())));
            }
            else // persistant entry
            {
                _ControlChatNonModal = ChildAdd(x, y, UiTextEntryChat.CreateChatEntryPersistentNonModal(width, height, Colors.EdgeBlack, false, _OnSendMessage, ChatEntry_OnSwitchMode));
            }
        }

        /// <summary>
        /// Returns the chat entry to write to. In modal mode it tries, in order, the entry that has
        /// keyboard focus, an entry already attached to the placeholder frame, and a new one when
        /// alwaysCreate is set; otherwise it returns null. In non-modal mode it returns the
        /// persistent entry.
        /// </summary>
        protected UiTextEntryChat GetChatEntry(bool alwaysCreate)
        {
            if (Settings.DungeonChatModal)
            {
                // modal: reuse the focused entry or attach one to the frame
                var control = CoreBusServices.Get<UserInterface>().KeyboardFocusControl as UiTextEntryChat;
                if (control != null)
                {
                    // no need to recreate, still open?
                    return control;
                }
                else if (_ControlChatNonModal != null && _ControlChatNonModal.Children.Count == 2 && _ControlChatNonModal.Children[1] is UiTextEntryChat)
                {
                    return _ControlChatNonModal.Children[1] as UiTextEntryChat;
                }
                else
                {
                    if (alwaysCreate)
                    {
                        return _ControlChatNonModal.ChildAdd(UiTextEntryChat.CreateChatEntryNonPersistantModal(_ControlChatNonModal.Width, _ControlChatNonModal.Height, _OnSendMessage, ChatEntry_OnSwitchMode));
                    }
                }
                return null;
            }
            else // non modal
            {
                return _ControlChatNonModal as UiTextEntryChat;
            }
        }

        private void ChatHistory_OnSwitchTab()
        {
            ChatUtility.ChatHistory_OnSwitchTab(_ControlChatHistory, GetChatEntry);
        }

        private void ChatEntry_OnSwitchMode(EMessageType msgType, string whisperTarget)
        {
            // Passes true, so switching mode creates a modal entry when none is attached yet.
            ChatUtility.ChatEntry_OnSwitchMode(GetChatEntry(true), _ControlChatHistory, msgType, whisperTarget, true);
        }
        #endregion Initialization
        #region Update

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            // Rebuilds the entry control as soon as the modal chat setting flips, without needing
            // a screen reload.
            if (_SavedSettingDungeonChatModal != Settings.DungeonChatModal)
            {
                _SavedSettingDungeonChatModal = Settings.DungeonChatModal;
                InitializeChatEntryControl();
            }

            var state = CoreBusServices.Get<ClientState>();

            if (state != null)
            {
                // Only messages whose types match the history's current tab filter are fetched and
                // appended.
                var messages = state.ChatCache.PollForNewMessages(_ControlChatHistory.MsgTypes);

                foreach (var msg in messages)
                {
                    _ControlChatHistory?.AddMessageChat(msg);
                }
            }

            base.Update(totalSeconds, frameSeconds);
        }

        internal void UpdatePOV(QuarizaMap map, MapPoint point)
        {
            _ControlPOV?.UpdateData(map, point);
        }

        internal void ResetAllMapDiffs()
        {
            _ControlPOV?.MapDiffs_ResetAll();
        }

        /// <summary>
        /// Reads the diff list three times, so every diff's invisible walls are added before any
        /// wall item, and all wall items before any floor item.
        /// </summary>
        internal void MapDiffs_Receive(SmsgDungeonMapDiff p, MapPoint myPosition)
        {
            if (p == null)
            {
                return;
            }

            foreach (var diff in p.ReadDiffList())
            {
                _ControlPOV.MapDiffs_AddInvisibleWalls(diff, myPosition);
            }

            foreach (var diff in p.ReadDiffList())
            {
                _ControlPOV.MapDiffs_AddWallItems(diff, myPosition);
            }

            foreach (var diff in p.ReadDiffList())
            {
                _ControlPOV.MapDiffs_AddFloorItems(diff, myPosition);
            }
        }


        private void AddUiInputBlocker()
        {
            // Removing first keeps a single token registered; calling this twice cannot leave an
            // orphaned blocker.
            RemoveUiInputBlocker();
            _InputBlocker = new object();
            CoreBusServices.Get<UserInterface>().AddInputBlocker(_InputBlocker);
        }

        private void RemoveUiInputBlocker()
        {
            if (_InputBlocker != null)
            {
                CoreBusServices.Get<UserInterface>().RemoveInputBlocker(_InputBlocker);
                _InputBlocker = null;
            }
        }

        internal void ShowPortrait(Serial serial, YsAppearanceData appearance, string name = null, IMobile buffs = null)
        {
            // A null appearance or an invalid one is ignored and no portrait appears.
            if (appearance?.IsValid != true)
            {
                return;
            }

            var control = new UiDungeonPortrait(serial, appearance, name, IsHiRes, buffs);
            ShowPortrait(control);
        }

        private void ShowPortrait(AControl portrait)
        {
            if (!IsInitialized)
            {
                // Only the latest request before initialization is kept; an earlier queued
                // portrait is replaced.
                _QueuedPortrait = portrait;
                return;
            }

            DismissPortrait();

            // Hi-res centers a 200 by 180 area in the POV. Lo-res targets screen point (30, 12)
            // converted into POV coordinates: with the POV at (3, 3) that is (27, 9).
            var x = IsHiRes ? (_ControlPOV.Width - 200) / 2 : (30 - _ControlPOV.X);
            var y = IsHiRes ? (_ControlPOV.Height - 180) / 2 : (12 - _ControlPOV.Y);
            _ControlPortrait = _ControlPOV.ChildAdd(x, y, portrait);
            // A Blackish frame filling the portrait's size is added as its child.
            _ControlPortrait.ChildAdd(new Frame(_ControlPortrait.Width, _ControlPortrait.Height)
            {
                HueFill = Colors.Blackish
            });
            _ControlPortrait.Layer = UILayer.OverDefault;
        }

        internal void ShowContextMenu(ContextMenu menu)
        {
            // Null menus and menus with an invalid serial are ignored.
            if (menu == null || !menu.Serial.IsValid)
            {
                return;
            }

            if (menu.Serial.IsItem)
            {
                // Only item serials are handled; the menu is attached to the item icon whose id
                // equals the serial, if one is on screen.
                CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiItemIcon>((int)menu.Serial)?.SetContextMenu(menu);
            }
        }

        /// <summary>
        /// The sheet is added to the root UI, not to _OpenWindows; when used as ToggleWindow's
        /// windowAction, ToggleWindow records it.
        /// </summary>
        internal AControl ShowCharacterSheet(GenericPlayer player, Action<AControl> onClose)
        {
            var loc = IsHiRes ? new Point(6, 6) : new Point(190, 37);

            var w = CoreBusServices.Get<UserInterface>().ChildAdd(loc.X, loc.Y, new UiDungeonCharacterSheet(player, onClose, IsHiRes));

            return w;
        }

        internal void DismissPortrait()
        {
            _ControlPortrait?.Dispose();
        }
        internal void DismissInventory()
        {
            // Disposes only the first inventory found in the UI tree.
            CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiInventory>()?.Dispose();
        }

        internal void DoChangeMapEffect(int mapIndex, Action doChangeMap)
        {
            // Input stays blocked from here until the fade's completion action removes the
            // blocker.
            AddUiInputBlocker();
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.Move_Change_Map);

            Fader.CreateFadeFromBlack(
                /*action: */() => RemoveUiInputBlocker(),
                /*startDelay: */0.5f,
                null,
                /*message: */Html.Build(Html.SpanLargeFff, GameSafe.MapName(mapIndex)),
                /*messageVpRectangle: */null,
                /*quickFade: */true,
                /*parent: */_ControlPOV
            );
        }

        internal void EnableActionIcons()
        {
            for (var i = 0; i < _ControlActionBtns.Length; ++i)
            {
                _ControlActionBtns[i].IsEnabled = true;
            }
        }

        internal void DisableActionIcons()
        {
            for (var i = 0; i < _ControlActionBtns.Length; ++i)
            {
                _ControlActionBtns[i].IsEnabled = false;
            }
        }


        /// <summary>
        /// Looks each window type up in the whole UI tree, not in _OpenWindows, and disposes the
        /// first match of each of the five types.
        /// </summary>
        internal void CloseOpenWindows_LoResOnly()
        {
            if (IsHiRes)
            {
                return;
            }

            var ui = CoreBusServices.Get<UserInterface>();

            var map = ui.GetControlOrChildMatchingThisType<UiDungeonMapSheet>();
            var character = ui.GetControlOrChildMatchingThisType<UiDungeonCharacterSheet>();
            var skills = ui.GetControlOrChildMatchingThisType<UiDungeonSkillMenu>();
            var inventory = ui.GetControlOrChildMatchingThisType<UiInventory>();
            var options = ui.GetControlOrChildMatchingThisType<UiWindowOptions>();

            map?.Dispose();
            character?.Dispose();
            skills?.Dispose();
            inventory?.Dispose();
            options?.Dispose();
        }

        protected void MenuThatCanCreateATarget_OnClose(AControl c)
        {
            // Close-only toggle by the closed window's type: in hi-res it drops and disposes the
            // matching list entry, and in lo-res it returns without changes.
            ToggleWindow(c.GetType(), null, false, true, false, true);
        }

        protected void MenuThatCannotCreateATarget_OnClose(AControl c)
        {
            ToggleWindow(c.GetType(), null, false, true, false, true);
        }

        internal void AddMessageTyped(EMessageType type, string text)
        {
            // Raises the message through EventSink instead of writing to _ControlChatHistory
            // directly, so the event's handlers decide where it shows.
            EventSink.InvokeMessage(type, null, text);
        }

        #endregion Update
    }
}
