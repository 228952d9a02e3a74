/*
 * Builds and runs the dungeon exploration screen on top of UiViewDungeon. It lays out a backdrop,
 * party tiles, a map and the movement and window buttons in either a hi-res or a lo-res layout.
 * Mouse drops, hotkeys and button clicks are then routed to window toggles, EventSink calls, or
 * the movement and trash callbacks the caller supplies. Explore_LoadControls must run first,
 * because it stores those callbacks and creates the backdrop and the party tile array that later
 * methods dereference. Explore_DisposeControls tears the screen down and clears the pointer flag
 * that loading set. The party and challenge dialogs share one message box stack, and each closes
 * every open box before it shows its own.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Client.UI.Dungeon;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets.Dungeon;

namespace BELRIRA.Legacy.Client.UI.Views
{
	/// <summary>
	/// Exploration view: the fields below hold the controls built by the loaders, which the update,
	/// input and drop handlers read afterwards.
	/// </summary>
	class UiViewDungeonExplore : UiViewDungeon
	{
		const int HiResPOVReduction = 40;

		/// <summary>
		/// Parent of nearly every control the loaders add, and disposed in Explore_DisposeControls.
		/// </summary>
		AControl _ControlBackdrop;
		/// <summary>
		/// Four tiles, one per party slot. Each tile's ID is compared as a Serial against player
		/// serials, and an ID of zero or less means nobody fills that slot.
		/// </summary>
		UiDungeonCharacterTile[] _ControlPartyTiles;
		/// <summary>
		/// Seven equipment slots; only the lo-res loader creates this array. Item1 is the serial of
		/// the item shown and Item2 its icon control. A null entry means the slot shows nothing.
		/// </summary>
		Tuple<Serial, AControl>[] _ControlEquipmentIcons;
		/// <summary>
		/// Lo-res only: invisible drop targets that Explore_UpdateCarryingItem compares against
		/// MouseOverControl. In hi-res these stay null.
		/// </summary>
		AControl _ControlInventory;
		AControl _ControlTrash;
		/// <summary>
		/// Null in lo-res. The null-conditional Length in Explore_UpdateMovementButtons then makes
		/// the loop run zero times.
		/// </summary>
		AControl[] _MovementBtnsHiRes;

		Action _OnTrashItem;
		Action<EMoveActionType> _OnMovement;

		/// <summary>
		/// Read from settings on every access rather than cached, so every layout choice follows
		/// the current setting.
		/// </summary>
		internal override bool IsHiRes => Settings.UseNewHiResUiInDungeon;

		protected override int HiResPOVWidth => 320;

		internal UiViewDungeonExplore(UiTextEntryChat.SendMessageHandler sendMessage) : base(sendMessage) { }

		/// <summary>
		/// The callbacks are stored before any control is built, because the button handlers and
		/// the map sheet invoke them later.
		/// </summary>
		internal void Explore_LoadControls(Action onTrashItem, Action<EMoveActionType> onMove)
		{
			_OnTrashItem = onTrashItem;
			_OnMovement = onMove;
			
			if (IsHiRes)
				Explore_LoadControls_HiRes();
			else
				Explore_LoadControls_LoRes();

			// Lets the pointer draw the item being carried while this view is active;
			// Explore_DisposeControls sets it back to false.
			CoreBusServices.Get<UiPointerController>().ShowPickedupItemOnThisGameMode = true;
		}

		internal void Explore_DisposeControls()
		{
			HideTrashPopup();
			_ControlBackdrop?.Dispose();
			DismissPortrait();
			// Lo-res windows are closed first, and then every window the base view tracks.
			CloseOpenWindows_LoResOnly();
			CloseAllWindows();
			CoreBusServices.Get<UiPointerController>().ShowPickedupItemOnThisGameMode = false;
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			// Runs every frame, so a change of party leader enables or disables the movement
			// buttons without any separate event.
			Explore_UpdateMovementButtons(CoreBusServices.Get<ClientState>().IsPartyLeader);
		}

		void Explore_LoadControls_HiRes()
		{
			// Hi-res backdrop on the Below layer; the party tiles, the map and every button hang
			// off it.
			_ControlBackdrop = UserInterface.ChildAdd(new Icon(BelriraTexture.FromFile("Common/Textures/DungeonUI/bg-320.png")));
			_ControlBackdrop.Layer = UILayer.Below;

			_ControlPartyTiles = new UiDungeonCharacterTile[4];
			int xShift = 20;
			for (int i = 0; i < _ControlPartyTiles.Length; i++)
				_ControlPartyTiles[i] = _ControlBackdrop.ChildAdd(363 - xShift + (i % 2 * 59), 2 + (i / 2 * 54), new UiDungeonCharacterTile(i, Explore_PartyTile_OnClick, true, 56, 50, IsHiRes));

			// Minimap at (343,110). The current mode goes through an "as" cast, so the control
			// gets null if the mode is not a ModeDungeon.
			_ControlBackdrop.ChildAdd(363 - xShift, 110, new UiDungeonMapControl(CoreBusServices.Get<CoreKernel>().CurrentMode as Modes.Dungeon.ModeDungeon, IsHiRes));

			//movement buttons
			_MovementBtnsHiRes = new Icon[]
			{
				CreateMovementButton_HiRes(310, 248, "l", Explore_MoveTurnLeft_OnClick),
				CreateMovementButton_HiRes(363, 248, "f", Explore_MoveTurnForward_OnClick),
				CreateMovementButton_HiRes(423, 248, "r", Explore_MoveTurnRight_OnClick),
				CreateMovementButton_HiRes(310, 281, "sl", Explore_MoveTurnLeftStrafe_OnClick),
				CreateMovementButton_HiRes(363, 281, "b", Explore_MoveTurnBack_OnClick),
				CreateMovementButton_HiRes(423, 281, "sr", Explore_MoveTurnRightStrafe_OnClick),
			};

			//window buttons
			_ControlActionBtns = new Icon[]
			{
				CreateWindowButton_HiRes(307, 320, "inv", Explore_InventoryIcon_OnClick),
				CreateWindowButton_HiRes(336, 320, "equip", Explore_EquipmentIcon_OnClick),
				CreateWindowButton_HiRes(365, 320, "spell", Explore_SpellIcon_OnClick),
				CreateWindowButton_HiRes(394, 320, "skill", Explore_SkillIcon_OnClick),
				CreateWindowButton_HiRes(423, 320, "map", Explore_MapIcon_OnClick),
				CreateWindowButton_HiRes(452, 320, "game", Explore_OptionsIcon_OnClick)
			};
		}

		/// <summary>
		/// Looks up sub-images by name in the move-button sheet: txName for the base image, and
		/// txName plus "-up", "-dn" and "-ds" for the states. For example, "sl" uses "sl", "sl-up",
		/// "sl-dn" and "sl-ds". The sheet is fetched again on every call.
		/// </summary>
		Icon CreateMovementButton_HiRes(int x, int y, string txName, AControl.ControlEventHandler onClick)
		{
			var parent = BelriraTexture.FromFile("Common/Textures/DungeonUI/btns-move.png");
			return _ControlBackdrop.ChildAdd(x, y, new IconInput(parent.GetNamedLocalTexture(txName), onClick).SetTextures(parent.GetNamedLocalTexture(txName + "-up"), parent.GetNamedLocalTexture(txName + "-dn"), parent.GetNamedLocalTexture(txName + "-ds")));
		}

		/// <summary>
		/// Same construction as the movement buttons, but using the window-button sheet.
		/// </summary>
		Icon CreateWindowButton_HiRes(int x, int y, string txName, AControl.ControlEventHandler onClick)
		{
			var parent = BelriraTexture.FromFile("Common/Textures/DungeonUI/btns-windows.png");
			return _ControlBackdrop.ChildAdd(x, y, new IconInput(parent.GetNamedLocalTexture(txName), onClick).SetTextures(parent.GetNamedLocalTexture(txName + "-up"), parent.GetNamedLocalTexture(txName + "-dn"), parent.GetNamedLocalTexture(txName + "-ds")));
		}

		/// <summary>
		/// Only the on-screen buttons are gated; keyboard movement in
		/// Explore_DoKeyboardInput_Movement does not check party leadership.
		/// </summary>
		internal void Explore_UpdateMovementButtons(bool isPartyLeader)
		{
			for (int i = 0; i < _MovementBtnsHiRes?.Length; i++)
				_MovementBtnsHiRes[i].IsEnabled = isPartyLeader;
		}

		void Explore_LoadControls_LoRes()
		{
			// A first appearance value of zero selects the extra overlay image added below.
			bool isMale = (CoreBusServices.Get<ClientState>().GetPlayer() as YsPlayer).Appearance[0] == 0;

			_ControlBackdrop = UserInterface.ChildAdd(new Icon(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/dungeon-bg.png"))));
			_ControlBackdrop.Layer = UILayer.Below;
			if (isMale)
				_ControlBackdrop.ChildAdd(204, 47, new Icon(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Images/0003.png"))));

			_ControlPartyTiles = new UiDungeonCharacterTile[4];
			for (int i = 0; i < _ControlPartyTiles.Length; i++)
				_ControlPartyTiles[i] = _ControlBackdrop.ChildAdd(189 + (i * 33), 2, new UiDungeonCharacterTile(i, Explore_PartyTile_OnClick, true, 31, 34, false));

			// Invisible, silent buttons that act as drop zones. The inventory one also opens the
			// inventory on click, while the trash one has no click handler and reacts only to
			// drops.
			_ControlInventory = _ControlBackdrop.ChildAdd(200, 144, new UiButton(28, 24, string.Empty, Explore_InventoryIcon_OnClick) { Noise = ELegacySound.None, IsVisible = false });
			_ControlTrash = _ControlBackdrop.ChildAdd(240, 144, new UiButton(28, 24, string.Empty, null) { Noise = ELegacySound.None, IsVisible = false });

			// movement buttons are not used in lo-res
			_MovementBtnsHiRes = null;

			// Four buttons at y=172, 31 px apart. Only the third texture slot is set, the same
			// slot that takes the "-ds" image in hi-res.
			_ControlActionBtns = new Icon[]
			{
				_ControlBackdrop.ChildAdd(193, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-00.png")), Explore_MapIcon_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-01.png")))),
				_ControlBackdrop.ChildAdd(224, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-02.png")), Explore_SpellIcon_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-03.png")))),
				_ControlBackdrop.ChildAdd(255, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-04.png")), Explore_SkillIcon_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-05.png")))),
				_ControlBackdrop.ChildAdd(286, 172, new IconInput(BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-06.png")), Explore_OptionsIcon_OnClick).SetTextures(null, null, BelriraTexture.FromFile(GameSafe.TexturePath("Textures/Ui/dungeon-ui-07.png"))))
			};

			// Seven empty slots, filled lazily by Explore_UpdateEquipment.
			_ControlEquipmentIcons = new Tuple<Serial, AControl>[7];
			// The achievements button is not kept in any field, so nothing here refers to it
			// again.
			_ControlBackdrop.ChildAdd(280, 144, new UiButtonAchievements(28, 24, string.Empty, Explore_Achievements_OnClick) {Noise = ELegacySound.None});
		}

		#region POV Controls

		/// <summary>
		/// Shows the fixed portrait only once while no portrait is up, and only when the POV's
		/// DrawDecoOverlay equals 128.
		/// </summary>
		internal void Explore_UpdatePovPortrait()
		{
			if (_ControlPortrait != null)
				return;

			if (_ControlPOV?.DrawDecoOverlay == 128)
				ShowPortrait(0, new YsAppearanceData(0, 66));
		}

		#endregion

		#region Player Inventory Controls

		/// <summary>
		/// Compares each of the seven slots by item serial and rebuilds only the slots that
		/// changed. For example, if slot 2 showed serial A and the player now holds B, A's icon is
		/// disposed and B's icon is added at EquipSheetPts[2]. A slot that is empty both times
		/// compares null to null and is left alone.
		/// </summary>
		internal void Explore_UpdateEquipment(GenericPlayer player)
		{
			if (_ControlEquipmentIcons == null)
				return;

			for (int i = 0; i < _ControlEquipmentIcons.Length; i++)
			{
				//check eq for serial differences
				YsItem playerEquip = player.GetItem<YsItem>(i);
				if (playerEquip?.Serial != _ControlEquipmentIcons[i]?.Item1)
				{
					if (_ControlEquipmentIcons[i] != null && _ControlEquipmentIcons[i].Item2 != null)
						_ControlEquipmentIcons[i].Item2.Dispose();

					_ControlEquipmentIcons[i] = null;

					//write new icon if item is not empty
					if (playerEquip != null)
					{
						UiItemIcon icon = UiItemIcon.Create(playerEquip, player.Serial, (byte) i, false, IsHiRes);
						_ControlBackdrop.ChildAdd(DisplayConstants.EquipSheetPts[i].X, DisplayConstants.EquipSheetPts[i].Y, icon);
						_ControlEquipmentIcons[i] = new Tuple<Serial, AControl>(playerEquip.Serial, icon);
					}
				}
			}
		}

		/// <summary>
		/// Resolves where a carried item is dropped, on either a left press or a left release. The
		/// order of checks is: bare background, the inventory zone, the trash zone, then a party
		/// tile.
		/// </summary>
		internal void Explore_UpdateCarryingItem(GenericPlayer player, GenericItem item)
		{
			var input = CoreBusServices.Get<IInput>();
			var mouseUp = input.HandleMouseEvent(MouseEvent.Up, MouseButton.Left);
			var mouseDn = input.HandleMouseEvent(MouseEvent.Down, MouseButton.Left);

			if (mouseUp || mouseDn)
			{
				// No control under the pointer: every 32-by-28 equipment rectangle is hit-tested,
				// and a drop is sent for each one that contains the pointer. The method returns
				// even when nothing matched.
				if (UserInterface.MouseOverControl == null)
				{
					for (int i = 0; i < DisplayConstants.EquipSheetPts.Length; i++)
					{
						var p = DisplayConstants.EquipSheetPts[i];
						if (new Rectangle(p.X, p.Y, 32, 28).Contains(UserInterface.UiMousePosition))
							EventSink.InvokeItemDrop(player.Serial, (byte) i);
					}

					return;
				}

				if (UserInterface.MouseOverControl == _ControlInventory)
				{
					// Backpack slots 10 to 29, the same 20 slots the inventory window shows. The
					// item goes to the first empty slot, and if all are full nothing is sent.
					for (int i = 10; i <= 29; i++)
					{
						if (player.GetItem(i) == null)
						{
							EventSink.InvokeItemDrop(player.Serial, (byte) i);

							//prevents rubber banding back to an item that has been moved
							return;
						}
					}

					return;
				}

				if (UserInterface.MouseOverControl == _ControlTrash)
				{
					Explore_DoTrashItem();
					return;
				}

				// ID zero or less marks an empty tile, so nothing happens there. Otherwise the
				// item is offered in trade to that tile's player serial.
				if (_ControlPartyTiles.Contains(UserInterface.MouseOverControl))
				{
					var characterTile = UserInterface.MouseOverControl as UiDungeonCharacterTile;
					if (characterTile.ID <= 0)
						return;

					EventSink.InvokeItemTrade((Serial)characterTile.ID, item.Serial);

					if (mouseDn)
						characterTile.ClearMouseDown(MouseButton.Left);
				}
			}
		}
		#endregion

		#region Controls for Movement

		/// <summary>
		/// Escape while targeting cancels the target and consumes the whole call. Otherwise chat,
		/// window hotkeys and movement are handled in that order.
		/// </summary>
		internal void Explore_DoKeyboardInput(ClientState world)
		{
			var input = CoreBusServices.Get<IInput>();

			if (world.HasTarget && input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Escape))
			{
				Explore_CancelTarget(world);
				return;
			}

			Explore_DoKeyboardInput_Chat();
			Explore_DoKeyboardInput_Ui(world, input);
			Explore_DoKeyboardInput_Movement(world, input);
		}

		/// <summary>
		/// Only in modal chat mode. Enter opens an empty chat entry and "/" opens one prefilled
		/// with "/", both using the selected tab's default message type.
		/// </summary>
		internal void Explore_DoKeyboardInput_Chat()
		{
			if (Settings.DungeonChatModal)
			{
				var input = CoreBusServices.Get<IInput>();

				if (input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Enter))
				{
					GetChatEntry(true).RestoreState(new ChatEntryState(_ControlChatHistory.SelectedTab.Definition.DefaultMessageType, string.Empty));
				}

				if (input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.OemQuestion)) // the / key
				{
					GetChatEntry(true).RestoreState(new ChatEntryState(_ControlChatHistory.SelectedTab.Definition.DefaultMessageType, "/"));
				}
			}
		}

		/// <summary>
		/// Does nothing when there is no target, so callers can invoke it unconditionally.
		/// </summary>
		void Explore_CancelTarget(ClientState world)
		{
			if (!world.HasTarget)
				return;

			AddMessageTyped(EMessageType.Flavor, "You cancel the target attempt.");
			world.ClearTarget();
		}

		/// <summary>
		/// Each hotkey toggles a window: an open one is disposed; otherwise targeting is cancelled,
		/// lo-res windows are closed and the window is opened. checkChat is passed only when chat
		/// is not modal.
		/// </summary>
		void Explore_DoKeyboardInput_Ui(ClientState world, IInput input)
		{
			if (IsChatOpen)
				return;

			// If chat mode isn't modal - do additional checks
			bool checkChat = !Settings.DungeonChatModal;

			// Open Character Sheet
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowCharacter, checkChatModal: checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiDungeonCharacterSheet>();
				if (isOpen != null)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					PartyMemberWindow_Toggle(world.PlayerSerial);
				}
			}

			// Open Equipment window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowEquipment, checkChatModal : checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiEquipment>();
				if (isOpen != null)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_EquipmentIcon_OnClick(null);
				}
			}

			// Open Inventory window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowInventory, checkChatModal: checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiInventory>();
				// An inventory that cannot be closed by hotkey falls through to the open path,
				// which calls ToggleWindow again.
				if (isOpen != null && isOpen.IsCloseableWithHotkey)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_InventoryIcon_OnClick(null);
				}
			}

			// Open Map window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowMap, checkChatModal: checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiDungeonMapSheet>();
				if (isOpen != null)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_MapIcon_OnClick(null);
				}
			}

			// Open Spell window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowSpells, checkChatModal: checkChat))
			{
				// Spells and skills share UiDungeonSkillMenu, and IsSpells tells them apart. With
				// the skill menu open, the spell key goes to the else branch, and
				// Explore_SpellIcon_OnClick switches that menu over to spells.
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiDungeonSkillMenu>();
				if (isOpen?.IsSpells == true)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_SpellIcon_OnClick(null);
				}
			}

			// Open Skill window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowSkills, checkChatModal: checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiDungeonSkillMenu>();
				if (isOpen?.IsSpells == false)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_SkillIcon_OnClick(null);
				}
			}

			// Open Option window
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyWindowOptions, checkChatModal: checkChat))
			{
				var isOpen = UserInterface.GetControlOrChildMatchingThisType<UiWindowOptions>();
				if (isOpen != null)
					isOpen.Dispose();
				else
				{
					Explore_CancelTarget(world);
					CloseOpenWindows_LoResOnly();
					Explore_OptionsIcon_OnClick(null);
				}
			}

			// Cast healing spell, if known
			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyHeal, checkChatModal: checkChat) && (world.GetPlayer() as YsPlayer).GetSpellLevelOneIndexed(20) > 0)
			{
				Explore_CancelTarget(world);
				CloseOpenWindows_LoResOnly();
				EventSink.InvokeSkill(20, true, false);
			}

			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyRepeatLastSpell, checkChatModal: checkChat))
			{
				Explore_DoLastSpell(world);
			}

			if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyTimeClock, checkChatModal: checkChat))
			{
				ToggleSpeedrunClock();
			}
		}

		/// <summary>
		/// Replays the skill or spell stored by ClientState. It reports in chat when nothing is
		/// stored or when the player's level in it is zero or below.
		/// </summary>
		private void Explore_DoLastSpell(ClientState world)
		{
			if (!world.GetLastSkill(out int index, out bool isSpell))
			{
				AddMessageTyped(EMessageType.Flavor, "Last spell/skill: none to repeat.");
				return;
			}

			var player = world.GetPlayer() as YsPlayer;
			if ((isSpell ? player.GetSpellLevelOneIndexed(index) : player.GetSkillLevelOneIndexed(index)) <= 0)
			{
				AddMessageTyped(EMessageType.Flavor, "Last spell/skill: can't cast that now.");
				return;
			}

			//exit target
			Explore_CancelTarget(world);

			//close all current open windows
			CloseOpenWindows_LoResOnly();

			//cast last spell on current target
			EventSink.InvokeSkill(index, isSpell, false);
		}

		/// <summary>
		/// With modal chat the configured keys are used; otherwise the arrow keys are used, and the
		/// strafes are the Left and Right checks with the extra flag set. Only the first matching
		/// key in the chain acts per call.
		/// </summary>
		void Explore_DoKeyboardInput_Movement(ClientState world, IInput input)
		{
			// No movement when blocked
			if (IsChatOpen || IsMovementBlocked)
				return;

			// check for movement inputs
			if (Settings.DungeonChatModal) // Movement with configured keys
			{
				if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyTurnLeft))
					_OnMovement.Invoke(EMoveActionType.TurnLeft);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyForward))
					_OnMovement.Invoke(EMoveActionType.Forward);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyTurnRight))
					_OnMovement.Invoke(EMoveActionType.TurnRight);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyLeft))
					_OnMovement.Invoke(EMoveActionType.Left);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyBack))
					_OnMovement.Invoke(EMoveActionType.Back);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Settings.KeyRight))
					_OnMovement.Invoke(EMoveActionType.Right);
			}
			else // Movement with arrow keys
			{
				if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left))
					_OnMovement.Invoke(EMoveActionType.TurnLeft);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Up))
					_OnMovement.Invoke(EMoveActionType.Forward);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Right))
					_OnMovement.Invoke(EMoveActionType.TurnRight);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left, false, false, true))
					_OnMovement.Invoke(EMoveActionType.Left);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Down))
					_OnMovement.Invoke(EMoveActionType.Back);
				else if (input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Right, false, false, true))
					_OnMovement.Invoke(EMoveActionType.Right);
			}
		}
		#endregion

		/// <summary>
		/// Asks for confirmation first. "Yes" runs the trash callback given to
		/// Explore_LoadControls, and "No" does nothing.
		/// </summary>
		void Explore_DoTrashItem()
		{
			Msgbox.Show("Are you sure you want to throw away this item?", new MsgboxBtnDef("Yes", Explore_DoTrashItem_Yes), new MsgboxBtnDef("No", Explore_DoTrashItem_No));
		}

		void Explore_DoTrashItem_Yes(AMsgbox msgbox)
		{
			_OnTrashItem.Invoke();
		}

		void Explore_DoTrashItem_No(AMsgbox msgbox) { }

		/// <summary>
		/// With null members, only the local player is shown, in tile 0. Otherwise members fill the
		/// tiles in order and the rest are emptied; for example, two members fill tiles 0 and 1 and
		/// clear tiles 2 and 3.
		/// </summary>
		internal void Explore_UpdatePartyTiles(Serial[] members)
		{
			var ws = CoreBusServices.Get<ClientState>();
			if (members == null)
			{
				_ControlPartyTiles[0].SetTilePlayer(ws.GetPlayer(), false, null);
				_ControlPartyTiles[1].SetTileEmpty(1);
				_ControlPartyTiles[2].SetTileEmpty(2);
				_ControlPartyTiles[3].SetTileEmpty(3);
				return;
			}

			for (int i = 0; i < members.Length; i++)
				_ControlPartyTiles[i].SetTilePlayer(ws.GetPlayer(members[i]), false, null);

			for (int i = members.Length; i < 4; i++)
				_ControlPartyTiles[i].SetTileEmpty(i);
		}

		/// <summary>
		/// Refreshes every tile whose ID matches this player's serial and leaves the others
		/// untouched.
		/// </summary>
		internal void Explore_UpdatePartyTileSingle(GenericPlayer player)
		{
			for (int i = 0; i < _ControlPartyTiles.Length; i++)
			{
				if ((Serial)_ControlPartyTiles[i].ID == player.Serial)
					_ControlPartyTiles[i].SetTilePlayer(player, false, null);
			}
		}

		/// <summary>
		/// Floats the text over the tile whose ID matches the packet's serial; nothing is shown if
		/// no tile matches.
		/// </summary>
		internal void Explore_ShowFloatingText(SmsgDungeonExploreFloatingText p)
		{
			for (int i = 0; i < _ControlPartyTiles.Length; i++)
			{
				if ((Serial)_ControlPartyTiles[i].ID == p.Serial)
					UiDungeonFloatingText.Create(_ControlPartyTiles[i], p.TextType, p.Text);
			}
		}

		#region Character Sheet

		/// <summary>
		/// Clicks on tiles without a valid serial are ignored.
		/// </summary>
		void Explore_PartyTile_OnClick(AControl c)
		{
			if (((Serial)c.ID).IsValid)
				PartyMemberWindow_Toggle((Serial)c.ID);
		}

		/// <summary>
		/// A dead player's target is cleared and the method goes on, while a living player carrying
		/// an item stops here. In targeting mode a known serial receives the target and targeting
		/// ends, and no sheet opens. Otherwise the character sheet is toggled, and the factory
		/// returns null when the serial is unknown.
		/// </summary>
		private void PartyMemberWindow_Toggle(Serial serial)
		{
			var world = CoreBusServices.Get<ClientState>();
			if (world.GetPlayer().IsDead)
				world.ClearTarget();
			else if (world.PickedUpItem != null)
				return;

			if (world.HasTarget)
			{
				if (world.GetPlayer(serial) != null)
				{
					world.SendTarget(serial);
					world.ClearTarget();
				}

				return;
			}

			ToggleWindow(typeof(UiDungeonCharacterSheet), () =>
			{
				var player = world.GetPlayer(serial);
				if (player == null)
					return null;

				return ShowCharacterSheet(player, PartyMemberWindow_OnClose);
			}, true, true, false, false);
		}

		/// <summary>
		/// Passing a null factory to ToggleWindow closes the sheet.
		/// </summary>
		void PartyMemberWindow_OnClose(AControl c)
		{
			ToggleWindow(typeof(UiDungeonCharacterSheet), null, false, true, false);
		}

		#endregion

		#region Movement & Buttons

		void Explore_MoveTurnLeft_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.TurnLeft);
		}

		void Explore_MoveTurnForward_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.Forward);
		}

		void Explore_MoveTurnRight_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.TurnRight);
		}

		void Explore_MoveTurnLeftStrafe_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.Left);
		}

		void Explore_MoveTurnBack_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.Back);
		}

		void Explore_MoveTurnRightStrafe_OnClick(AControl control)
		{
			_OnMovement.Invoke(EMoveActionType.Right);
		}

		/// <summary>
		/// The map sheet receives _OnMovement, so movement from inside the map uses the same
		/// callback as the buttons.
		/// </summary>
		internal void ShowMapWindow()
		{
			ToggleWindow(typeof(UiDungeonMapSheet), () =>
			{
				var defaultXY = IsHiRes ? new Point(6, 6) : new Point(190, 37);
				return UserInterface.ChildAdd(
					defaultXY.X,
					defaultXY.Y,
					new UiDungeonMapSheet(Explore_MapFrame_OnClose, _OnMovement, IsHiRes));
			}, false, true, true, true);
		}

		void Explore_MapIcon_OnClick(AControl c)
		{
			ShowMapWindow();
		}

		void Explore_MapFrame_OnClose(AControl c)
		{
			ToggleWindow(c.GetType(), null, false, true, false);
		}

		/// <summary>
		/// If the shared menu is open in skill mode, it is closed first so that the following
		/// toggle opens spell mode instead of just closing the menu.
		/// </summary>
		void Explore_SpellIcon_OnClick(AControl c)
		{
			var defaultXY = IsHiRes ? new Point(6, 6) : new Point(32, 10);

			var skillSheet = this.GetWindow<UiDungeonSkillMenu>();
			if (skillSheet?.IsSpells == false)
				ToggleWindow(typeof(UiDungeonSkillMenu), null, false, true, false);

			ToggleWindow(typeof(UiDungeonSkillMenu), () => UserInterface.ChildAdd(defaultXY.X, defaultXY.Y, new UiDungeonSkillMenu(MenuThatCanCreateATarget_OnClose, true, false, IsHiRes)), false, false, true, true);
		}

		/// <summary>
		/// Mirror of the spell handler: a menu open in spell mode is closed first so that skill
		/// mode opens.
		/// </summary>
		void Explore_SkillIcon_OnClick(AControl c)
		{
			var defaultXY = IsHiRes ? new Point(6, 6) : new Point(32, 10);

			var skillSheet = this.GetWindow<UiDungeonSkillMenu>();
			if (skillSheet?.IsSpells == true)
				ToggleWindow(typeof(UiDungeonSkillMenu), null, false, true, false);

			ToggleWindow(typeof(UiDungeonSkillMenu), () => UserInterface.ChildAdd(defaultXY.X, defaultXY.Y, new UiDungeonSkillMenu(MenuThatCanCreateATarget_OnClose, false, false, IsHiRes)), false, false, true, true);
		}

		void Explore_OptionsIcon_OnClick(AControl c)
		{
			UiWindowOptions.Show(MenuThatCannotCreateATarget_OnClose);
		}

		#endregion

		#region Item Windows

		void Explore_EquipmentIcon_OnClick(AControl c)
		{
			ToggleWindow(typeof(UiEquipment), () =>
			{
				var defaultXY = new Point(183, 6);
				return UserInterface.ChildAdd(defaultXY.X, defaultXY.Y, new UiEquipment(CoreBusServices.Get<ClientState>().GetPlayer() as YsPlayer, Explore_OnCloseEquipWindow, BELRIRA.Assets.Colors.InventoryBlue));
			}, true);
		}

		/// <summary>
		/// First slot 10 matches slots 10 to 29, where Explore_UpdateCarryingItem places drops.
		/// </summary>
		void Explore_InventoryIcon_OnClick(AControl c)
		{
			Explore_ShowInventoryWindow(BELRIRA.Assets.Colors.InventoryBlue, "Inventory", 10);
		}

		void Explore_Achievements_OnClick(AControl c)
		{
			ToggleWindow(typeof(UiWindowAchievements), () => UiWindowAchievements.Show(MenuThatCannotCreateATarget_OnClose, false), false, false, true, true);
		}

		/// <summary>
		/// Shows 20 slots starting at firstSlot. In hi-res the window also gets its own background
		/// texture.
		/// </summary>
		void Explore_ShowInventoryWindow(Microsoft.Xna.Framework.Color fillHue, string caption, int firstSlot)
		{
			ToggleWindow(typeof(UiInventory), () =>
			{
				var defaultXY = IsHiRes ? new Point(6, 70) : new Point(2, 2);
				return UserInterface.ChildAdd(
					defaultXY.X,
					defaultXY.Y,
					UiInventory.CreateInventoryWindowOneGroup(
						CoreBusServices.Get<ClientState>().GetPlayer(),
						Explore_OnCloseInventoryWindow,
						fillHue,
						caption,
						firstSlot,
						20,
						IsHiRes,
						bgTexturePath: "Common/Textures/DungeonUI/win-172-154.png"
					)
				);
			}, true, true, false);
		}
		/// <summary>
		/// The caption depends on the loot type, and any other value falls back to "Loot". The
		/// window is flagged IsLootWindow so that closing it can report status.
		/// </summary>
		internal void Explore_ShowLootWindow(ELootType lootType)
		{
			string caption = string.Empty;
			switch (lootType)
			{
				case ELootType.Dungeon:
					caption = "Dungeon Loot";
					break;
				case ELootType.Encounter:
					caption = "Encounter Loot";
					break;
				default:
					caption = "Loot";
					break;
			}

			if (IsHiRes)
			{
				ToggleWindow(typeof(UiInventory), null, false, true, false); //close inv window when a bag (container) is double clicked
				ToggleWindow(typeof(UiInventory), () =>
				{
					var sheet = UserInterface.ChildAdd(6, 6, UiInventory.CreateLootWindowTwoGroups(CoreBusServices.Get<ClientState>().GetPlayer(), Explore_OnCloseInventoryWindow, Color.Transparent, caption, 30, 5, "Inventory", 10, 20, IsHiRes, bgTexturePath: "Common/Textures/DungeonUI/win-172-218.png"));
					sheet.IsLootWindow = true;
					sheet.ChildAdd(3, 3, new Icon(BelriraTexture.FromFile("Common/Textures/ui.png").GetNamedLocalTexture("icon-window-locked-hires"))
					{
						AlwaysDrawAsAlpha = true
					});

					return sheet;
				}, true, true, false);
			}
			else
			{
				// Lo-res variant: fixed position, a dark blue fill, and no lock icon.
				ToggleWindow(typeof(UiInventory), () =>
				{
					var sheet = UserInterface.ChildAdd(2, 2, UiInventory.CreateLootWindowTwoGroups(CoreBusServices.Get<ClientState>().GetPlayer(), Explore_OnCloseInventoryWindow, BELRIRA.Assets.Colors.BlueDark, caption, 30, 5, "Inventory", 10, 20, IsHiRes));
					sheet.IsLootWindow = true;
					return sheet;
				}, true, true, false);
			}
		}

		/// <summary>
		/// When a loot window closes while the player's status is BlockedLootWindowOpen, Ready is
		/// sent to the server before the window is toggled shut.
		/// </summary>
		void Explore_OnCloseInventoryWindow(AControl c)
		{
			if ((c as UiInventory)?.IsLootWindow == true && CoreBusServices.Get<ClientState>().GetPlayer().DungeonStatus == EDungeonStatus.BlockedLootWindowOpen)
				CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgDungeonStatusChanged(EDungeonStatus.Ready));

			ToggleWindow(c.GetType(), null, false, true, false);
		}

		void Explore_OnCloseEquipWindow(AControl c)
		{
			ToggleWindow(c.GetType(), null, false, true, false);
		}

		#endregion


		#region Party Join Dialogs
		/// <summary>
		/// Msgbox.CloseAll closes every open message box, including a pending trash confirmation,
		/// before this one is shown.
		/// </summary>
		internal void Explore_ShowPartyJoinWaiting(MsgboxAction onCancel)
		{
			Explore_ClosePartyRequest();
			Msgbox.Show("Waiting for a response to your party join request...", new MsgboxBtnDef("Cancel", onCancel));
		}

		internal void Explore_ShowPartyRequest(string name, MsgboxAction onAccept, MsgboxAction onDeny)
		{
			Explore_ClosePartyRequest();
			Msgbox.Show(name + " asks to join your party.", new MsgboxBtnDef("Accept", onAccept), new MsgboxBtnDef("Deny", onDeny));
		}

		internal void Explore_ClosePartyRequest()
		{
			Msgbox.CloseAll();
		}
		#endregion

		#region Champion Battle Dialogs
		/// <summary>
		/// Uses the same close-all then show pattern as the party dialogs, so only one request box
		/// is up at a time.
		/// </summary>
		internal void Explore_ShowChallengeWaiting(MsgboxAction onCancel)
		{
			Explore_CloseChallengeRequest();
			Msgbox.Show("Waiting for a response to your challenge...", new MsgboxBtnDef("Cancel", onCancel));
		}

		internal void Explore_ShowChallengeRequest(string name, MsgboxAction onAccept, MsgboxAction onDeny)
		{
			Explore_CloseChallengeRequest();
			Msgbox.Show(name + " challenges you to Champion Battle!", new MsgboxBtnDef("Accept", onAccept), new MsgboxBtnDef("Deny", onDeny));
		}

		internal void Explore_CloseChallengeRequest()
		{
			Msgbox.CloseAll();
		}

		#endregion
	}
}
