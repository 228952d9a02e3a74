/*
 * Builds inventory grids in which each clickable tile stands for one container slot, keeps item
 * icons on those tiles in step with the container, and turns clicks into item drop, pickup, use or
 * trash events through EventSink. Each static factory runs the private constructor, which lays out
 * the tiles, and then SetSlotIndexes fills the tile-to-slot table that every later update and drop
 * reads. Update then calls UpdateInventory every frame; combat grids fill their icons once, while
 * other grids rebuild only the icons whose item changed. UiItemIcon draws a single item and
 * registers itself by serial in a shared static table, so item-update events can refresh its
 * texture and tooltip.
 */
using System; 
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Icons;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;
using Constants = BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	/// <summary>
	/// Displayed as a window on the screen (when ClientState.DisplayBackPackometer is false, 
	/// otherwise this control displays the "backpackometer" window), or displayed as a 
	/// "small version" (only during battle) for easy access to inventory items when in battle.
	/// This control is a child control of UiGame when ClientState.DisplayBackPackometer
	/// is false, or is a child control of the UiBackpackometer when ClientState.DisplayBackPackometer
	/// is true (we need to keep this window from being pushed to the top of the "Z-Order" in 
	/// the render layers).
	/// 
	/// (Note, items that are dropped into a container remain children of their previous container
	///  until the next time the player window is initialized - therefore any logic that shows
	///  the chest as being empty must NOT additionally leverage ClientState.ClientOnly_LootWindow_ItemsInChest, as
	///  ClientOnly_LootWindow_ItemsInChest is guaranteed to be empty within the client state)
	/// </summary>
	internal class UiInventory : Frame
	{
		/// <summary>
		/// Borderless grid with no caption or close button, sized exactly to its tiles; on player
		/// containers each tile also gets a slot-type icon, and onUpdate runs after any frame in
		/// which a tile's icon was replaced.
		/// </summary>
		internal static UiInventory CreateInventorySlots(
			IHasItems container,
			int firstItemSlot,
			int firstGroupCount,
			int widthCount,
			bool isHiRes,
			Action onUpdate = null, 
			int yOffset = 0,
			Point[] iconPositions = null)
		{
			var inventory = new UiInventory(container, null, widthCount, firstGroupCount, 0, 0, isHiRes: isHiRes, yOffset: yOffset, iconPositions: iconPositions);
			SetSlotIndexes(inventory, 0, firstItemSlot, firstGroupCount);
			AddSlotIcons(inventory);
			inventory._OnUpdate = onUpdate;
			return inventory;
		}

		/// <summary>
		/// Captioned five-wide window whose tiles map one-to-one onto firstGroupCount consecutive
		/// container slots starting at firstItemSlot; Escape and the hotkey close it.
		/// </summary>
		internal static UiInventory CreateInventoryWindowOneGroup(
			IHasItems container, 
			Action<AControl> onClose, 
			Color colorFill,
			string firstCaption, 
			int firstItemSlot, 
			int firstGroupCount,
			bool isHiRes,
			string bgTexturePath = null)
		{
			var inventory = new UiInventory(
				container,
				firstCaption,
				5,
				firstGroupCount,
				0,
				0,
				onClose: onClose,
				colorFill: colorFill,
				isHiRes: isHiRes,
				bgTexturePath: bgTexturePath) {
				IsCloseableWithHotkey = true,
				IsCloseableWithEscape = true
			};
			SetSlotIndexes(inventory, 0, firstItemSlot, firstGroupCount);
			return inventory;
		}

		internal static UiInventory CreateLootWindowTwoGroups(
			IHasItems container,
			Action<AControl> onClose,
			Color colorFill,
			string firstCaption,
			int firstGroupItemSlot,
			int firstGroupCount,
			string secondCaption,
			int secondGroupItemSlot,
			int secondGroupCount,
			bool isHiRes,
			string bgTexturePath = null)
		{
			// Both groups share one grid, and the divider index pushes every tile from the second
			// group down so the second caption fits between them.
			var inventory = new UiInventory(
				container,
				firstCaption,
				5,
				firstGroupCount + secondGroupCount,
				0,
				0,
				addDividerAt: firstGroupCount,
				onClose: onClose,
				colorFill: colorFill,
				isHiRes: isHiRes,
				bgTexturePath: bgTexturePath) {
				IsCloseableWithHotkey = true,
				IsCloseableWithEscape = true
			};
			// Places the second caption inside the divider gap, just above the first tile of the
			// second group.
			var offsetY = isHiRes ? 58 : 43;
			inventory.ChildAdd(
				0, 
				offsetY, 
				new Label(inventory.Width, 12, "<center><font style='font: large; color: #eee;'>" + secondCaption) { DrawTextShadow = true });
			SetSlotIndexes(inventory, 0, firstGroupItemSlot, firstGroupCount);
			SetSlotIndexes(inventory, firstGroupCount, secondGroupItemSlot, secondGroupCount);
			return inventory;
		}
		
		internal static UiInventory CreateBattle(
			IHasItems container,
			Action<AControl> onClose,
			Color colorFill,
			string firstCaption,
			int firstGroupItemSlot,
			int firstGroupCount,
			bool isHiRes,
			string bgTexturePath = null)
		{
			// The fixed 234 by 118 size may be enlarged by the close-button sizing in the
			// constructor. Combat grids fill tiles in order, so their slot table is overwritten by
			// the icons' own slot numbers when items are clicked.
			var inventory = new UiInventory(
				container,
				firstCaption,
				5,
				firstGroupCount,
				234, 
				118,
				combatUseOnly: true,
				onClose: onClose,
				colorFill: colorFill,
				isHiRes: isHiRes,
				bgTexturePath: bgTexturePath) { IsCloseableWithEscape = true };

			SetSlotIndexes(inventory, 0, firstGroupItemSlot, firstGroupCount);
			return inventory;
		}

		/// <summary>
		/// Tile whose ID is Serial.MinusOne; dropping a held item on it asks for confirmation and
		/// then sends a drop to that serial.
		/// </summary>
		internal static AControl CreateTrashTile(bool isHiRes)
		{
			const int TILE_W = 32;
			var tile = new FrameClickable(TILE_W, isHiRes ? 32 : 28)
			{
				HueEdge = BELRIRA.Assets.Colors.GreyMedium,
				HueFill = BELRIRA.Assets.Colors.GreyMedium,
				BevelAmount = 127,
				ID = (int)Serial.MinusOne,
			};
			tile.ChildAdd(
				6, 
				isHiRes ? 8 : 7, 
				new Icon(22, isHiRes ? 16 : 13, BelriraTexture.FromFile(@"Common\Textures\trash-icon.png")));
			// Both press and release are handled, so an item can be trashed by clicking it onto
			// the tile or by dragging and releasing it there.
			return tile
				.SubscribeToMouseUp(Explore_DoTrashItem)
				.SubscribeToMouseDown(Explore_DoTrashItem);
		}

		private bool _CombatUseOnlySetupComplete;

		/// <summary>
		/// Does nothing unless an item is held. The confirmation box appears only while the pointer
		/// controller still shows the held item.
		/// </summary>
		private static void Explore_DoTrashItem(AControl control, int x, int y, MouseButton btn)
		{
			var item = CoreBusServices.Get<ClientState>(false)?.GetPickedUpItem<YsItem>();
			if (item == null)
			{
				return;
			}

			if (!CoreBusServices.Get<UiPointerController>(true).HidePickedupItem)
			{
				Msgbox.Show(
					"Are you sure you want to throw away this item?", 
					new MsgboxBtnDef(
						"Yes", 
						Explore_DoTrashItem_Yes),
					new MsgboxBtnDef(
						"No", 
						Explore_DoTrashItem_No));
			}
		}
		/// <summary>
		/// Slot 0 is a placeholder; the target serial Serial.MinusOne marks the drop as a discard.
		/// </summary>
		private static void Explore_DoTrashItem_Yes(AMsgbox msgbox) => 
			EventSink.InvokeItemDrop(Serial.MinusOne, 0);
		private static void Explore_DoTrashItem_No(AMsgbox msgbox)
		{
		}
		
		/// <summary>
		/// Tiles step by size plus edgeExpand, so low-res tiles overlap by one pixel and hi-res
		/// tiles leave a one-pixel gap. Example, low-res, five wide, divider at 5, colour fill set:
		/// index 7 gives x = 31*2 = 62 and y = 27*1 + 12 = 39, then the offsets make it (70, 52).
		/// </summary>
		private static void GetTileArea(UiInventory c, int index, out int x, out int y, out int w, out int h)
		{
			var edgeExpand = c._IsHiRes ? 1 : -1;
			w = 32;
			h = c._IsHiRes ? 32 : 28;
			x = (w + edgeExpand) * (index % c._SlotsWide);
			y = (h + edgeExpand) * (index / c._SlotsWide);
			if (c._AddDividerAt.HasValue && c._AddDividerAt.Value <= index)
			{
				y += c._IsHiRes ? 20 : 12;
			}

			// An explicit position replaces both the grid spot and the divider shift.
			if (c._IconPositions?.Length > index)
			{
				// if we're using explicit positions then we don't use the backdrop offsets
				x = c._IconPositions[index].X;
				y = c._IconPositions[index].Y;
				return;
			}
			x += c._OffsetX;
			y += c._OffsetY;
		}

		private readonly IHasItems _Container;
		private readonly Action<AControl> _OnClose;
		
		/// <summary>
		/// Maps each tile index to the container slot it shows; the factories fill it after
		/// construction.
		/// </summary>
		private readonly int[] _SlotIndexes;
		/// <summary>
		/// Icon shown on each tile, or null for an empty tile; indexed like _SlotIndexes.
		/// </summary>
		private readonly Icon[] _ItemIcons;
		
		private readonly int _SlotsWide;
		private readonly bool _CombatUseOnly;
		private readonly int? _AddDividerAt;
		private readonly int _OffsetX;
		private readonly int _OffsetY;
		private readonly bool _Sounds;
		private readonly bool _IsHiRes;
		private readonly Point[] _IconPositions;
		
		private UiInventory(
			IHasItems container,
			string caption,
			int slotsWide,
			int slotsCount,
			int width,
			int height,
			bool combatUseOnly = false,
			int? addDividerAt = null,
			Action<AControl> onClose = null,
			Color? colorFill = null,
			bool isHiRes = false,
			int yOffset = 0,
			Point[] iconPositions = null,
			string bgTexturePath = null)
			: base(width, height)
		{
			this._Container = container;
			this._OnClose = onClose;
			this._SlotsWide = slotsWide;
			this._CombatUseOnly = combatUseOnly;
			this._AddDividerAt = addDividerAt;
			this._CombatUseOnlySetupComplete = false;
			this._IsHiRes = isHiRes;
			this._IconPositions = iconPositions;

			// Offsets make room for the bevelled border and caption when a fill colour is given;
			// borderless grids only use yOffset.
			if (!colorFill.HasValue)
			{
				this._OffsetX = 0;
				this._OffsetY = yOffset;
			}
			else if (this._IsHiRes)
			{
				this._OffsetX = 4;
				this._OffsetY = 19 + yOffset;
			}
			else
			{
				this._OffsetX = 8;
				this._OffsetY = 13 + yOffset;
			}

			if (colorFill.HasValue)
			{
				this.Layer = UILayer.OverDefault;
				this.HueEdge = colorFill.Value;
				this.HueFill = colorFill.Value;
				this.BevelAmount = 129;
			}
			else
			{
				this.HueEdge = Color.Transparent;
				this.HueFill = Color.Transparent;
			}

			// A background texture sets the initial size, and the tile layout below may still
			// enlarge it.
			if (this._IsHiRes && bgTexturePath != null)
			{
				var tex = BelriraTexture.FromFile(bgTexturePath);
				if (tex != null)
				{
					this.ChildAdd(0, 0, new Icon(tex));
					if (this.ChildLast != null)
					{
						this.Width = tex.LocalWidth;
						this.Height = tex.LocalHeight;
					}
				}
			}

			this._SlotIndexes = new int[slotsCount];
			this._ItemIcons = new Icon[slotsCount];
			// Each tile's ID is its own index, which the mouse handlers use to look up
			// _SlotIndexes.
			for (var i = 0; i < slotsCount; i++)
			{
				GetTileArea(this, i, out var x, out var y, out var w, out var h);
				this.ChildAdd(
						x,
						y,
						new FrameClickable(w, h)
						{
							HueEdge = BELRIRA.Assets.Colors.GreyMedium,
							HueFill = BELRIRA.Assets.Colors.GreyMedium,
							BevelAmount = 127,
							ID = i,
						})
					.SubscribeToMouseUp(this.InventoryTile_OnMouseUp)
					.SubscribeToMouseDown(this.InventoryTile_OnMouseDown);
			}

			// At this point ChildLast is the last tile added, so the frame grows to fit the tile
			// grid plus a margin before the close control is placed.
			if (this._OnClose != null)
			{
				if (isHiRes)
				{
					if (this.Height < this.ChildLast.Bottom + 4)
					{
						this.Height = this.ChildLast.Bottom + 4;
					}
					if (this.Width < this.ChildLast.Right + 4)
					{
						this.Width = this.ChildLast.Right + 4;
					}

					var g = BelriraTexture.FromFile(@"Common/Textures/ui.png");
					var pixelsOffsetForFrameTexture = String.IsNullOrEmpty(bgTexturePath) ? 4 : 2;
					this.ChildAdd(
						this.Width - (15 - pixelsOffsetForFrameTexture),
						4 - pixelsOffsetForFrameTexture,
						new IconInput(
								g.GetNamedLocalTexture("btn-close"),
								this.CloseButton_OnClick)
							.SetTextures(
								g.GetNamedLocalTexture("btn-close-up"),
								g.GetNamedLocalTexture("btn-close-dn"),
								null));
				}
				else
				{
					if (this.Height < this.ChildLast.Bottom + 16)
					{
						this.Height = this.ChildLast.Bottom + 16;
					}
					if (this.Width < this.ChildLast.Right + 8)
					{
						this.Width = this.ChildLast.Right + 8;
					}
					UiCtors.CreateButton_Standard(
						this,
						(this.Width - 78) / 2,
						this.Height - 15,
						78,
						11,
						"CLOSE",
						this.HueFill,
						null,
						this.CloseButton_OnClick);
				}
			}
			else
			{
				// Without a close action the frame is sized exactly to the last tile's right and
				// bottom edges.
				this.Width = this.ChildLast.Right;
				this.Height = this.ChildLast.Bottom;
			}

			// The caption is added only after the width is final, so the centred label spans the
			// whole frame.
			if (colorFill.HasValue)
			{
				var y = this._IsHiRes
					? String.IsNullOrEmpty(bgTexturePath) ? 6 : 4
					: 4;
				this.ChildAdd(
					0, 
					y, 
					new Label(this.Width, 12, "<center><font style='font: large; color: #eee;'>" + caption) { DrawTextShadow = true });
			}

			// Open and close sounds play only for windows that have a close action.
			this._Sounds = onClose != null;
		}

		internal override void Initialize()
		{
			if (this._Sounds)
			{
				CoreBusServices.Get<AudioService>(true).PlaySoundEffect(Constants.ELegacySound.UI_Box_Open);
			}
			base.Initialize();
		}

		internal override void Dispose()
		{
			// Guards against a second call so the close sound and _OnClose run once.
			if (this.IsDisposed)
			{
				return;
			}

			if (this._Sounds)
			{
				CoreBusServices.Get<AudioService>(true).PlaySoundEffect(Constants.ELegacySound.UI_Box_Close);
			}
			base.Dispose();
			for (var i = 0; i < this._ItemIcons.Length; i++)
			{
				// don't use disposableClear, as some are not our children
				this._ItemIcons[i] = null;
			}
			// The close action runs after teardown, so it sees a control that is already disposed.
			this._OnClose?.Invoke(this);
		}

		private void CloseButton_OnClick(AControl c) => this.Dispose();

		internal override bool HandlesMouseInput => true;
		internal bool IsCloseableWithEscape { get; set; }
		internal bool IsCloseableWithHotkey { get; private set; }
		internal bool IsLootWindow { get; set; }

		private Action _OnUpdate
		{ 
			get; 
			set; 
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);
			this.UpdateInventory();

			// Escape closes only windows that set IsCloseableWithEscape, such as the factory
			// windows.
			if (this.IsCloseableWithEscape && CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.Escape))
			{
				this.Dispose();
			}
		}

		private void UpdateInventory()
		{
			// A container item asks for its contents once and then waits for
			// ClientOnly_Container_HasRequestedItems before asking again.
			var genericItem = this._Container as GenericItem;
			if (genericItem?.IsContainer == true && !genericItem.ClientOnly_Container_HasRequestedItems)
			{
				genericItem.ClientOnly_Container_RequestContents();
			}

			if (this._CombatUseOnly)
			{
				this.UpdateInventory_CombatOnce();
				return;
			}
			this.UpdateInventory_ExplorationEveryFrame();
		}

		/// <summary>
		/// Packs combat-usable items from container slots 0 to 34 into consecutive tiles, so a
		/// tile's index need not match the item's slot. Each icon keeps the real slot number.
		/// Because the setup flag is set once, later inventory changes do not show until the
		/// control is rebuilt.
		/// </summary>
		private void UpdateInventory_CombatOnce()
		{
			if (this._CombatUseOnlySetupComplete)
			{
				return;
			}

			var index = 0;
			for (var i = 0; i < 35; i++)
			{
				var item = this._Container.GetItem<YsItem>(i);
				if (item == null || !item.IsUsableInCombat(GameSafe.GameID))
				{
					// item is not a potion
					// or item is not able to be used by the given skill class type
					continue;
				}

				// Further usable items are left out once every tile is filled.
				if (index >= this._ItemIcons.Length)
				{
					break;
				}

				GetTileArea(this, index, out var x, out var y, out var w, out var h);
				this._ItemIcons[index] = this.ChildAdd(
					x,
					y,
					UiItemIcon.Create(item, this._Container.Serial, (byte)i, isCombat: true, _IsHiRes));
				index++;
			}

			this._CombatUseOnlySetupComplete = true;
		}

		/// <summary>
		/// An icon is kept only when the container's item at the mapped slot has the same serial.
		/// Otherwise the old icon is disposed and, if an item is present, a new one is created,
		/// which also catches items that swapped slots.
		/// </summary>
		private void UpdateInventory_ExplorationEveryFrame()
		{
			var anyChanged = false;
			for (var i = 0; i < this._ItemIcons.Length; i++)
			{
				// An empty tile reads as Serial.Zero.
				var itemSerial = (this._ItemIcons[i] as UiItemIcon)?.ItemSerial ?? Serial.Zero;
				var item = this._Container.GetItem<YsItem>(this._SlotIndexes[i]);
				if (item != null && item.Serial == itemSerial)
				{
					continue;
				}
				anyChanged = true;
				if (this._ItemIcons[i] != null)
				{
					this._ItemIcons[i]?.Dispose();
					this._ItemIcons[i] = null;
				}
				if (item == null)
				{
					continue;
				}

				GetTileArea(this, i, out var x, out var y, out var w, out var h);
				this._ItemIcons[i] = this.ChildAdd(
					x,
					y,
					UiItemIcon.Create(item, this._Container.Serial, (byte)this._SlotIndexes[i], isCombat: false, _IsHiRes));
			}

			// _OnUpdate runs after every pass in which any tile reached the replacement path.
			if (anyChanged)
			{
				this._OnUpdate?.Invoke();
			}
		}

		private void InventoryTile_OnMouseUp(AControl c, int x, int y, MouseButton btn) => 
			this.AttemptDrop(btn, c.ID);
		private void InventoryTile_OnMouseDown(AControl c, int x, int y, MouseButton btn) => 
			this.AttemptDrop(btn, c.ID);
		/// <summary>
		/// The tile ID is turned back into the container slot. Only the left button counts, and
		/// only when the client state allows dropping the held item.
		/// </summary>
		private void AttemptDrop(MouseButton btn, int gumpLocalID)
		{
			if (btn != MouseButton.Left || !CoreBusServices.Get<ClientState>(true).AllowDropPickedUpItem)
			{
				return;
			}

			EventSink.InvokeItemDrop(this._Container.Serial, (byte)this._SlotIndexes[gumpLocalID]);
		}
		
		/// <summary>
		/// Example: a loot window with three slots from slot 10 and two from slot 20 gives the
		/// table [10, 11, 12, 20, 21].
		/// </summary>
		private static void SetSlotIndexes(UiInventory frame, int first, int offset, int count)
		{
			for (var i = 0; i < count; i++)
			{
				frame._SlotIndexes[first + i] = offset + i;
			}
		}
		
		/// <summary>
		/// Only player containers get these overlays. Every FrameClickable child is treated as a
		/// tile, with its ID used as a tile index.
		/// </summary>
		private static void AddSlotIcons(UiInventory frame)
		{
			if (!(frame._Container is GenericPlayer))
			{
				return;
			}

			foreach (var child in frame.Children)
			{
				if (!(child is FrameClickable tileframe))
				{
					continue;
				}
				var iconName = GetSlotIcon(frame._SlotIndexes[tileframe.ID]);
				if (iconName == null)
				{
					continue;
				}

				var iconTex = BelriraTexture.FromFile(@"Common\Textures\ui.png").GetNamedLocalTexture(iconName);
				// Centres the 16-pixel icon on the tile, at (8, 8) in hi-res or (8, 6) in low-res.
				tileframe.ChildAdd(
					(tileframe.Width - 16) / 2,
					(tileframe.Height - 16) / 2,
					new Icon(iconTex));
			}
		}

		/// <summary>
		/// Returns the named ui.png region for a slot with a special meaning, or null for ordinary
		/// slots.
		/// </summary>
		private static string GetSlotIcon(int slot)
		{
			switch ((Constants.EItemSlot)slot)
			{
				default: return null;
				case Constants.EItemSlot.EquipmentStart: return "inv-slot-helmet";
				case Constants.EItemSlot.Chest: return "inv-slot-armor";
				case Constants.EItemSlot.MainHand: return "inv-slot-weapon";
				case Constants.EItemSlot.OffHand: return "inv-slot-shield";
				case Constants.EItemSlot.Trinket0: return "inv-slot-trinket0";
				case Constants.EItemSlot.Trinket1: return "inv-slot-trinket1";
				case Constants.EItemSlot.InventoryStart: return "inv-slot-trade";
			}
		}
	}

	internal class UiItemIcon : IconInput
	{
		/// <summary>
		/// Maps each item serial to its currently initialised icon, so item-update events can find
		/// it. A later icon for the same serial replaces the earlier entry.
		/// </summary>
		private static readonly Dictionary<Serial, UiItemIcon> _ActiveIcons;

		static UiItemIcon()
		{
			_ActiveIcons = new Dictionary<Serial, UiItemIcon>();
			EventSink.OnItemUpdated += EventSink_OnItemUpdated;
		}

		/// <summary>
		/// A null item is looked up under Serial.Zero. A match only marks the texture for reload on
		/// the icon's next Update or Initialize and refreshes an open item tooltip.
		/// </summary>
		private static void EventSink_OnItemUpdated(GenericItem item)
		{
			if (!_ActiveIcons.TryGetValue(item?.Serial ?? Serial.Zero, out var icon))
			{
				return;
			}

			icon._MustReinitializeTexture = true;
			(icon.Tooltip as UiWindowToolTipItem)?.UpdateTooltip(icon._Item);
		}

		internal static UiItemIcon Create(YsItem item, Serial parentSerial, byte slot, bool isCombat, bool isHiRes) =>
			new UiItemIcon(item, isCombat, parentSerial, slot, 32, isHiRes ? 32 : 28);

		private readonly YsItem _Item;
		internal readonly Serial ParentSerial;
		internal readonly byte Slot;
		private readonly bool _IsCombat;

		private bool _MustReinitializeTexture;
		private int _StackOrChargesCount;
		private Label _StackOrChargesLabel;

		private UiItemIcon(YsItem item, bool isCombat, Serial parentSerial, byte slot, int w, int h)
			: base(w, h, null)
		{
			this._Item = item;
			// The control ID carries the item serial, not the tile index.
			this.ID = (int)this._Item.Serial;
			this.ParentSerial = parentSerial;
			this.Slot = slot;
			this._IsCombat = isCombat;
			// Starts as true, so the first Initialize or Update loads the texture.
			this._MustReinitializeTexture = true;
			
			this._CreateTooltipOnMouseOver = this.CreateMouseOverTooltip;
		}

		internal override void Initialize()
		{
			if (this._MustReinitializeTexture)
			{
				this.ReinitializeTexture();
			}

			lock (UiItemIcon._ActiveIcons)
			{
				UiItemIcon._ActiveIcons[this._Item.Serial] = this;
			}
			base.Initialize();
		}

		internal override void Dispose()
		{
			lock (UiItemIcon._ActiveIcons)
			{
				// Removes the entry by serial, so an icon disposed after a newer icon for the same
				// item has registered also removes that newer entry.
				UiItemIcon._ActiveIcons.Remove(this._Item.Serial);
			}
			base.Dispose();
		}
		
		private void ReinitializeTexture()
		{
			if (!this._MustReinitializeTexture)
			{
				return;
			}

			// The flag is cleared before loading, so an update event that arrives during the load
			// starts another reload.
			this._MustReinitializeTexture = false;
			var iconFile = BelriraTexture.FromFile(MedievaIconFile.GetFullPathFromEnum(this._Item.IconFile));
			this.Texture = iconFile.GetTileTexture(this._Item.IconIndex, 32);
			this.DrawData = DataUtility.MakePaletteZ(this._Item.Palette);
		}

		internal Serial ItemSerial => this._Item.Serial;
		internal override void Update(double totalSeconds, double frameSeconds)
		{
			if (this._MustReinitializeTexture)
			{
				this.ReinitializeTexture();
			}

			// A count label appears only for items with charges left or stacks of more than one.
			// Charges win when MaxCharges is positive; for example, a stack of 5 with no charges
			// shows "5" in #eee.
			if ((this._Item.MaxCharges > 0 && this._Item.Charges > 0) ||
				(this._Item.StackMax > 1 && this._Item.StackCurrent > 1))
			{
				var displayValue = this._Item.MaxCharges > 0
					? this._Item.Charges
					: this._Item.StackCurrent;
				// The label is rebuilt only when the shown number changes, not every frame.
				if (this._StackOrChargesLabel == null || this._StackOrChargesCount != displayValue)
				{
					this._StackOrChargesLabel?.Dispose();
					this._StackOrChargesCount = displayValue;
					var color = this._Item.MaxCharges > 0 ? "caf" : "eee";
					this._StackOrChargesLabel = new Label(
							32 - 4,
							10, 
							BELRIRA.Assets.Html.Build(BELRIRA.Assets.Html.Right, BELRIRA.Assets.Html.SpanSmall(color), displayValue)) 
						{ 
							DrawTextShadow = false 
						};
					this.ChildAdd(2, 18, this._StackOrChargesLabel);
				}
			}
			base.Update(totalSeconds, frameSeconds);
		}
		internal override bool AlwaysDrawAsAlpha => true;

		protected override void MouseDown(int x, int y, MouseButton button)
		{
			// In combat, the left button looks at the item and the right button uses it; all other
			// buttons are ignored.
			if (this._IsCombat)
			{
				if (button == MouseButton.Left)
				{
					EventSink.InvokeBattleItemLook(this.ItemSerial);
					return;
				}
				if (button == MouseButton.Right)
				{
					EventSink.InvokeBattleItemUse(this.ItemSerial);
					return;
				}
				return;
			}

			if (button == MouseButton.Left)
			{
				// While an item is held, a left press on another item drops it into this icon's
				// slot instead of picking this one up.
				if (CoreBusServices.Get<ClientState>(true).AllowDropPickedUpItem)
				{
					EventSink.InvokeItemDrop(ParentSerial, Slot);
					return;
				}

				CoreBusServices.Get<IInput>(true).HandleMouseEvent(MouseEvent.Down, MouseButton.Left);
				EventSink.InvokeItemPickup(ItemSerial);
				return;
			}
			
			if (button == MouseButton.Right)
			{
				var state = CoreBusServices.Get<ClientState>(true);
				var item = state.GetItem(ItemSerial, 0);
				// Without an item or a player result this falls back to FailUnknownError. The
				// three failure codes below each show a localised message, and any other response
				// goes on to the use request.
				var rsp = item?.CanUse(state.GetPlayer() as YsPlayer, true) ?? Constants.EItemUseResponse.FailUnknownError;
				
				// simple response
				if (rsp == Constants.EItemUseResponse.FailPlayerDead)
				{
					EventSink.InvokeMessage(
						Constants.EMessageType.Flavor, 
						string.Empty, 
						AutoLocalizeNumbers.Localize(108));
					return;
				}

				if (rsp == Constants.EItemUseResponse.FailWrongClass)
				{
					EventSink.InvokeMessage(
						Constants.EMessageType.Flavor, 
						string.Empty, 
						AutoLocalizeNumbers.Localize(105));
					return;
				}
			
				if (rsp == Constants.EItemUseResponse.FailUnknownError)
				{
					EventSink.InvokeMessage(
						Constants.EMessageType.Flavor, 
						string.Empty, 
						AutoLocalizeNumbers.Localize(109));
					return;
				}

				EventSink.InvokeItemUse(ItemSerial);
			}
		}

		protected override void MouseUp(int x, int y, MouseButton button)
		{
			if (button == MouseButton.Left && CoreBusServices.Get<ClientState>(true).AllowDropPickedUpItem)
			{
				EventSink.InvokeItemDrop(ParentSerial, Slot);
			}
		}

		private AControl CreateMouseOverTooltip(AControl c, int x, int y)
		{
			// No tooltip is shown while an item is being carried.
			if (CoreBusServices.Get<ClientState>(true).PickedUpItem != null)
			{
				return null;
			}
			return UiWindowToolTipItem.Show(this._Item, this.ScreenX + 20, this.ScreenX, this.ScreenY);
		}

		internal void SetContextMenu(BELRIRA.Core.Data.ContextMenus.ContextMenu menu) =>
			this.SetToolTip(UiWindowToolTipContextMenu.Show(menu, this.ScreenX + 20, this.ScreenX, this.ScreenY));

		/// <summary>
		/// Prints the serial as eight hex digits, for example "Icon for 0x0000002A in slot 3".
		/// </summary>
		public override string ToString() => $"Icon for 0x{this.ItemSerial:X8} in slot {this.Slot}";
	}
}
