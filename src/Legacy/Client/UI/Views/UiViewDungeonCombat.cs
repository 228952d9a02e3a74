/*
 * Runs the combat screen of the dungeon view, which has twelve combatant tiles, an action prompt
 * label and a row of action buttons. Combat_LoadControls stores the caller's callbacks and builds
 * either the hi-res or the lo-res layout; every other Combat_ method uses the tile array and
 * button array it creates, so it must run first. Tiles are found by comparing their ID, cast to
 * Serial, with an entity serial. Keyboard hotkeys and button clicks lead to the same click
 * handlers. Each path that can re-enable the action buttons afterwards reapplies _IsFleeEnabled to
 * the flee button.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Dungeon;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Chat;
using Microsoft.Xna.Framework.Input;

namespace BELRIRA.Legacy.Client.UI.Views
{
    internal class UiViewDungeonCombat : UiViewDungeon
    {

        /// <summary>
        /// Twelve tiles: indices 0 to 5 form the top group and 6 to 11 the bottom group, and each
        /// tile's ID is what the serial lookups below compare against.
        /// </summary>
        private UiDungeonCharacterTile[] _ControlCombatantTiles;
        private Label _ControlActionLabel;

        private CharacterTileClickHandler _OnClickTile;
        private Action _OnClickFlee;
        private Action _OnCancelTarget;

        /// <summary>
        /// Remembers whether fleeing is allowed, so the flee button can be turned off again after a
        /// window closes or a hotkey runs.
        /// </summary>
        private bool _IsFleeEnabled;
        /// <summary>
        /// Position of the flee button in _ControlActionBtns. It is 2 in the hi-res layout and 4 in
        /// the lo-res layout, because the two layouts fill the array in a different order.
        /// </summary>
        private int _FleeIndex;


        internal override bool IsHiRes => Settings.UseNewHiResUiInDungeon;
        protected override int HiResPOVWidth => 240;

        internal UiViewDungeonCombat(UiTextEntryChat.SendMessageHandler sendMessage)
            : base(sendMessage)
        {
        }

        /// <summary>
        /// Must be called before any other Combat_ method, because it creates the tile and button
        /// arrays those methods index. The three callbacks are stored first, so the controls built
        /// next can call them.
        /// </summary>
        internal void Combat_LoadControls(
            CharacterTileClickHandler clickTile,
            Action clickFlee,
            Action cancelTarget)
        {
            _OnClickTile = clickTile;
            _OnClickFlee = clickFlee;
            _OnCancelTarget = cancelTarget;

            if (IsHiRes) { Combat_LoadControlsHiRes(); return; }
            Combat_LoadControlsLoRes();
        }

        private void Combat_LoadControlsHiRes()
        {
            var bg = ChildAdd(new Icon(BelriraTexture.FromFile("Common/Textures/DungeonUI/bg-combat.png")) { Layer = UILayer.Below });
            _ControlActionLabel = bg.ChildAdd(307, 254, new Label(171, 15) { DrawTextShadow = true });

            // Each group of six puts indices 0 to 3 in a row of four and indices 4 and 5 in a row
            // of two, on 59-pixel columns for 56-pixel tiles.
            _ControlCombatantTiles = new UiDungeonCharacterTile[12];
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                int xx, yy;
                bool isTop = (x / 6) == 0;
                var i = (x % 6);
                var _i = i >= 4;
                if (isTop)
                {
                    // The back pair moves back three columns. With x=4 (i=4), xx = 244 + (4-3)*59
                    // = 303 and yy = 13. With x=0, xx = 244 and yy = 67.
                    xx = 244 + (i - (_i ? 3 : 0))*59;
                    yy = (_i ? 013 : 067);
                }
                else
                {
                    // The bottom group mirrors the top group: the row of four is at y 125 and the
                    // pair at y 179, so the pairs sit on the outer edges. For example, x=10 gives
                    // xx = 303 and yy = 179.
                    xx = 244 + (i - (_i ? 3 : 0))*59;
                    yy = (_i ? 179 : 125);
                }

                // The third argument, !isTop, is true only for the bottom-group tiles (indices 6
                // to 11).
                _ControlCombatantTiles[x] = bg.ChildAdd(xx, yy,
                    new UiDungeonCharacterTile(x, Combat_CombatantTile_OnClick, !isTop, 56, 50, IsHiRes));
            }

            var btns = BelriraTexture.FromFile("Common/Textures/DungeonUI/btns-combat.png");
            // Button order is attack, inventory, flee, spell, skill, options. Index 0 is attack in
            // both layouts, which Combat_DoKeyboardInput relies on.
            _ControlActionBtns = new Icon[]
            {
                bg.ChildAdd(307, 277, new IconInput(btns.GetNamedLocalTexture("attack"), Combat_BtnAttack_OnClick)
                    .SetTextures(btns.GNLT("attack-up"), btns.GNLT("attack-dn"), btns.GNLT("attack-ds"))),
                bg.ChildAdd(365, 277, new IconInput(btns.GetNamedLocalTexture("inv"), Combat_BtnInventory_OnClick)
                    .SetTextures(btns.GNLT("inv-up"), btns.GNLT("inv-dn"), btns.GNLT("inv-ds"))),
                bg.ChildAdd(423, 277, new IconInput(btns.GetNamedLocalTexture("flee"), Combat_BtnFlee_OnClick)
                    .SetTextures(btns.GNLT("flee-up"), btns.GNLT("flee-dn"), btns.GNLT("flee-ds"))),

                bg.ChildAdd(307, 319, new IconInput(btns.GetNamedLocalTexture("spell"), Combat_BtnSpell_OnClick)
                    .SetTextures(btns.GNLT("spell-up"), btns.GNLT("spell-dn"), btns.GNLT("spell-ds"))),
                bg.ChildAdd(365, 319, new IconInput(btns.GetNamedLocalTexture("skill"), Combat_BtnSkill_OnClick)
                    .SetTextures(btns.GNLT("skill-up"), btns.GNLT("skill-dn"), btns.GNLT("skill-ds"))),
                bg.ChildAdd(423, 319, new IconInput(btns.GetNamedLocalTexture("game"), Combat_BtnOptions_OnClick)
                    .SetTextures(btns.GNLT("game-up"), btns.GNLT("game-dn"), btns.GNLT("game-ds"))),
            };

            _FleeIndex = 2;
        }

        private void Combat_LoadControlsLoRes()
        {
            var bg = ChildAdd(new Icon(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/dungeon-bg.png"))) { Layer = UILayer.Below });

            var backim = bg.ChildAdd(188, 0, new Icon(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Images/0004.png"))));
            _ControlCombatantTiles = new UiDungeonCharacterTile[12];
            // Same grouping as the hi-res loop, on 33-pixel columns, with positions relative to
            // the backim image at (188, 0) rather than to bg.
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                int xx, yy;
                bool isTop = (x / 6) == 0;
                var i = (x % 6);
                if (isTop)
                {
                    // The pair starts at x 34 instead of 1. For example, i=4 gives xx=34 and i=5
                    // gives xx=67, while i=3 gives xx = 1 + 33*3 = 100.
                    xx = i >= 4 ? 34 + 33 * (i-4) : 1 + 33 * i;
                    yy = i >= 4 ? 2 : 39;
                }
                else
                {
                    // Here the row of four is at y 81 and the pair at y 118. In the top group the
                    // pair is at y 2 and the four at y 39.
                    xx = i >= 4 ? 34 + 33 * (i-4) : 1 + 33 * i;
                    yy = i < 4 ? 81 : 118;
                }

                _ControlCombatantTiles[x] = backim.ChildAdd(xx, yy,
                    new UiDungeonCharacterTile(x, Combat_CombatantTile_OnClick, !isTop, 31, 34, false));
            }
            
            _ControlActionLabel = bg.ChildAdd(192, 158, new Label(128, 15) {DrawTextShadow = true});

            // Button order is attack, spell, skill, inventory, flee, and there is no options
            // button. That is why the flee index here is 4.
            _ControlActionBtns = new Icon[]
            {
                bg.ChildAdd(193, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-08.png")), Combat_BtnAttack_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-09.png")))),
                bg.ChildAdd(224, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-02.png")), Combat_BtnSpell_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-03.png")))),
                bg.ChildAdd(255, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-04.png")), Combat_BtnSkill_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-05.png")))),
                bg.ChildAdd(286, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-10.png")), Combat_BtnInventory_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-11.png")))),
                bg.ChildAdd(294, 126, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-12.png")), Combat_BtnFlee_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-13.png")))),
            };

            _FleeIndex = 4;
        }

        /// <summary>
        /// Reads hotkeys for the combat screen. Escape while a target is pending cancels it and
        /// returns, so the same key press triggers nothing else.
        /// </summary>
        internal void Combat_DoKeyboardInput()
        {
            var keyboard = CoreBusServices.Get<IInput>();

            // Cancel targeting anywhere
            var world = CoreBusServices.Get<ClientState>();
            if (world.HasTarget && keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Escape))
            {
                _OnCancelTarget();
                return;
            }

            // In modal chat mode, Enter opens the chat entry with empty text and the question-mark
            // key opens it already holding "/", both using the selected tab's default message
            // type.
            if (Settings.DungeonChatModal)
            {
                if (keyboard.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Enter))
                {
                    GetChatEntry(true)
                        .RestoreState(new ChatEntryState(_ControlChatHistory.SelectedTab.Definition.DefaultMessageType,
                            ""));
                }
                if (keyboard.HandleKeyboardEvent(KeyboardEvent.Press, Keys.OemQuestion))
                {
                    GetChatEntry(true).RestoreState(new ChatEntryState(_ControlChatHistory.SelectedTab.Definition.DefaultMessageType,
                        "/"));
                }
            }

            // The attack button's enabled state acts as the gate for whether action hotkeys are
            // accepted at all. Hotkeys are also ignored while modal chat is open.
            if (!_ControlActionBtns[0].IsEnabled.Value) return;
            if (Settings.DungeonChatModal && IsChatOpen) return;
            
            var ui = CoreBusServices.Get<UserInterface>();
            // When chat is not modal, the action hotkeys require Alt, which separates them from
            // ordinary typing.
            bool doALT = !Settings.DungeonChatModal;
            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowCharacter, alt: doALT))
            {
                // The character-sheet hotkey acts like a click on the player's own tile, with team
                // 0.
                Combat_HotkeyToggleWindow(ui, typeof(UiDungeonCharacterSheet), () => { _OnClickTile((int)world.PlayerSerial, 0); });
            }

            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyAttack, alt: doALT))
            {
                // Attack and flee pass no window type, so Combat_HotkeyToggleWindow always runs
                // their action instead of toggling a window.
                Combat_HotkeyToggleWindow(ui, null, () => { Combat_BtnAttack_OnClick(null); });
            }

            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowSpells, alt: doALT))
            {
                Combat_HotkeyToggleWindow(ui, typeof(UiDungeonSkillMenu), () => { Combat_BtnSpell_OnClick(null); });
            }
            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowSkills, alt: doALT))
            {
                Combat_HotkeyToggleWindow(ui, typeof(UiDungeonSkillMenu), () => { Combat_BtnSkill_OnClick(null); });
            }

            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowInventory, alt: doALT))
            {
                Combat_HotkeyToggleWindow(ui, typeof(UiInventory), () => { Combat_BtnInventory_OnClick(null); });
            }

            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyFlee, alt: doALT))
            {
                Combat_HotkeyToggleWindow(ui, null, () => { Combat_BtnFlee_OnClick(null); });
            }

            if (keyboard.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyTimeClock, alt: doALT))
            {
                ToggleSpeedrunClock();
            }
        }

        /// <summary>
        /// Acts as a toggle. If a window of the given type is open, it is disposed, the action
        /// icons are re-enabled and nothing else runs. Otherwise any pending target is cancelled,
        /// open windows are closed and onInvoke runs. In both branches the flee button is turned
        /// off again when fleeing is not allowed.
        /// </summary>
        private void Combat_HotkeyToggleWindow(UserInterface ui, Type typeOfWindowToToggle, Action onInvoke)
        {
            if (typeOfWindowToToggle != null)
            {
                var control = ui.GetControlByType(typeOfWindowToToggle);
                if (control != null)
                {
                    control.Dispose();
                    EnableActionIcons();
                    if (!_IsFleeEnabled)
                    {
                        _ControlActionBtns[_FleeIndex].IsEnabled = false;
                    }
                    return;
                }
            }

            _OnCancelTarget();
            CloseOpenWindows_LoResOnly();
            if (!_IsFleeEnabled)
            {
                _ControlActionBtns[_FleeIndex].IsEnabled = false;
            }
            onInvoke?.Invoke();
        }

        /// <summary>
        /// Disposes the portrait, the inventory and any open map, character, skill or inventory
        /// window, so none of them outlive the combat screen.
        /// </summary>
        internal void Combat_DisposeControls()
        {
            DismissPortrait();
            DismissInventory();
            CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiDungeonMapSheet>()?.Dispose();
            CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiDungeonCharacterSheet>()?.Dispose();
            CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiDungeonSkillMenu>()?.Dispose();
            CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiInventory>()?.Dispose();
        }

        /// <summary>
        /// Linear scan that returns the first tile whose ID matches the serial, or null when no
        /// tile matches.
        /// </summary>
        internal UiDungeonCharacterTile Combat_GetTileBySerial(Serial serial)
        {
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                if ((Serial)_ControlCombatantTiles[x].ID == serial) return _ControlCombatantTiles[x];
            }
            return null;
        }

        internal void Combat_ClearHighlights()
        {
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                _ControlCombatantTiles[x].RemoveHighlight();
            }
        }

        /// <summary>
        /// Clears every highlight first, so only tiles matching this serial end up highlighted.
        /// </summary>
        internal void Combat_HighlightActiveTile(Serial serial)
        {
            Combat_ClearHighlights();

            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                if ((Serial)_ControlCombatantTiles[x].ID == serial)
                {
                    _ControlCombatantTiles[x].AddHighlight();
                }
            }
        }

        internal void Combat_RemoveEntity(Serial serial)
        {
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                if ((Serial)_ControlCombatantTiles[x].ID == serial)
                {
                    // The tile is passed its own array index, which SetTileEmpty receives in every
                    // call in this class.
                    _ControlCombatantTiles[x].SetTileEmpty(x);
                }
            }
        }

        /// <summary>
        /// Stores the flag and applies it to the flee button immediately; the stored value is what
        /// later reapplications use.
        /// </summary>
        internal void Combat_SetFleeEnabled(bool isEnabled)
        {
            _IsFleeEnabled = isEnabled;
            _ControlActionBtns[_FleeIndex].IsEnabled = isEnabled;
        }

        /// <summary>
        /// Particle kinds that are not listed return without drawing anything. The listed kinds
        /// draw on every tile whose ID matches the serial.
        /// </summary>
        internal void Combat_ShowParticle(Serial targetSerial, EBattleParticle particleIndex)
        {
            QuarizaAnimationData sheet;
            switch (particleIndex)
            {
                case EBattleParticle.LegacyBloodSpatter: sheet = QuarizaAnimationData.CombatBloodSpatter; break;
                case EBattleParticle.LegacyMagicAttack: sheet = QuarizaAnimationData.CombatMagicAttack; break;
                case EBattleParticle.LegacyMagicDefense: sheet = QuarizaAnimationData.CombatMagicDefense; break;
                default: return;
            }

            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                if ((Serial)_ControlCombatantTiles[x].ID == targetSerial)
                {
                    UiDungeonParticle.Create(_ControlCombatantTiles[x], sheet);
                }
            }
        }

        internal void Combat_UpdateEntityAction(BattleReadyData battleReadyData)
        {
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                if ((Serial)_ControlCombatantTiles[x].ID == battleReadyData.Serial)
                {
                    // The waiting icon appears only when the combatant is not ready and none of
                    // the bits in mask 0b10110 are set. For example, flags 0b00001 give 0 after
                    // the mask, so the icon shows; flags 0b00010 do not, so the status icon is
                    // cleared. The continue statement only skips the ClearStatusIcon call.
                    if (!battleReadyData.IsReady && ((byte)battleReadyData.StateFlags & 0b10110) == 0)
                    {
                        _ControlCombatantTiles[x].SetStatusIconWaiting();
                        continue;
                    }

                    _ControlCombatantTiles[x].ClearStatusIcon();
                }
            }
        }

        /// <summary>
        /// index is used directly into the twelve-tile array, so valid values are 0 to 11.
        /// </summary>
        internal void Combat_SetTileEmpty(int index, bool asSelected)
        {
            if (asSelected)
            {
                _ControlCombatantTiles[index].SetTileEmptyButSelected(index);
                return;
            }

            _ControlCombatantTiles[index].SetTileEmpty(index);
        }

        internal void Combat_SetTilePlayer(int index, GenericPlayer mobile, byte team)
        {
            // The second argument is true only in the lo-res layout.
            _ControlCombatantTiles[index].SetTilePlayer(mobile, !IsHiRes, team);
        }

        internal void Combat_SetTileMonster(int index, GenericMonster mobile)
        {
            _ControlCombatantTiles[index].SetTileMonster(mobile);
        }

        internal void Combat_UpdateTileAsPlayer(GenericPlayer player)
        {
            // If no tile carries the player's serial, FirstOrDefault yields null and the update is
            // skipped.
            var tile = _ControlCombatantTiles.Where(d => (Serial)d.ID == player.Serial).FirstOrDefault();
            tile?.SetTilePlayer(player, !IsHiRes);
        }

        internal void Combat_UpdateTileAsMonster(GenericMonster m)
        {
            var tile = _ControlCombatantTiles.Where(d => (Serial)d.ID == m.Serial).FirstOrDefault();
            tile?.SetTileMonster(m);
        }

        internal void Combat_SetActionPrompt(string text)
        {
            // The prompt text is wrapped in centered large-span markup before being set as the
            // label's caption.
            _ControlActionLabel.Caption = Html.Build(Html.Center, Html.SpanLargeDdd, text);
        }

        internal void Combat_SetAllTilesEmpty()
        {
            for (int x = 0; x < _ControlCombatantTiles.Length; x++)
            {
                _ControlCombatantTiles[x].SetTileEmpty(x);
            }
        }


        private void Combat_CombatantTile_OnClick(AControl c)
        {
            // Passes the clicked tile's ID and its ChallengeTeam to the handler given to
            // Combat_LoadControls.
            _OnClickTile(c.ID, (c as UiDungeonCharacterTile).ChallengeTeam);
        }

        private void Combat_BtnAttack_OnClick(AControl c)
        {
            // No window type is given and the builder returns null, because attacking opens no
            // window. It starts targeting a physical attack and prompts the player to pick an
            // enemy.
            ToggleWindow(null, () =>
            {
                CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Button_Yes);
                CoreBusServices.Get<ClientState>().AddTargetPhysicalAttack();
                Combat_SetActionPrompt("Use Weapon On...");
                AddMessageTyped(EMessageType.Flavor, "Select enemy or [Esc] to cancel...");
                return null;
            });
        }

        private void Combat_BtnSpell_OnClick(AControl c)
        {
            ToggleWindow(typeof(UiDungeonSkillMenu), () =>
            {
                Combat_SetActionPrompt("Choose Your Spell!");
                // The second constructor argument is true here and false in the skill handler;
                // that is the only difference between the spell and skill menus.
                return UserInterface.ChildAdd(32, 10, new UiDungeonSkillMenu(Combat_SkillMenu_OnClose, true, true, IsHiRes));
            });
        }

        private void Combat_BtnSkill_OnClick(AControl c)
        {
            ToggleWindow(typeof(UiDungeonSkillMenu), () =>
            {
                Combat_SetActionPrompt("Choose Your Skill!");
                return UserInterface.ChildAdd(32, 10, new UiDungeonSkillMenu(Combat_SkillMenu_OnClose, false, true, IsHiRes));
            });
        }

        private void Combat_BtnInventory_OnClick(AControl c)
        {
            ToggleWindow(typeof(UiInventory), () =>
            {
                // The inventory window is placed at (6, 6) in hi-res and at (2, 2) in lo-res.
                var location = IsHiRes ? new Point(6, 6) : new Point(2, 2);
                Combat_SetActionPrompt("Use An Item!");
                return UserInterface.ChildAdd(location.X, location.Y,
                    UiInventory.CreateBattle(
                        CoreBusServices.Get<ClientState>().GetPlayer(),
                        Combat_ItemMenu_OnClose,
                        Colors.ItemMenuRed,
                        "Usable Items",
                        10,
                        20,
                        IsHiRes,
                        "Common/Textures/DungeonUI/win-172-154.png"));
            });
        }

        private void Combat_BtnFlee_OnClick(AControl c)
        {
            // Checked here as well as on the button, because the flee hotkey calls this method
            // directly.
            if (!_IsFleeEnabled) return;
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Button_No);
            _OnClickFlee();
        }

        private void Combat_BtnOptions_OnClick(AControl control)
        {
            // Options closes with MenuThatCannotCreateATarget_OnClose, while the item and skill
            // menus below use MenuThatCanCreateATarget_OnClose.
            UiWindowOptions.Show(MenuThatCannotCreateATarget_OnClose);
        }

        private void Combat_ItemMenu_OnClose(AControl c)
        {
            // After the shared close handling, the flee button is disabled again if fleeing is not
            // allowed.
            MenuThatCanCreateATarget_OnClose(c);
            if (!_IsFleeEnabled)
            {
                _ControlActionBtns[_FleeIndex].IsEnabled = false;
            }
        }

        private void Combat_SkillMenu_OnClose(AControl c)
        {
            // Restores the default action prompt, since opening the menu replaced it with "Choose
            // Your Spell!" or "Choose Your Skill!".
            MenuThatCanCreateATarget_OnClose(c);
            Combat_SetActionPrompt("Choose Your Action!");
            if (!_IsFleeEnabled)
            {
                _ControlActionBtns[_FleeIndex].IsEnabled = false;
            }
        }

        /// <summary>
        /// Receives a tile's ID and team; the character-sheet hotkey passes the player serial and 0
        /// instead.
        /// </summary>
        internal delegate void CharacterTileClickHandler(int tileID, int tileTeam);
    }
}
