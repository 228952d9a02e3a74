extern alias server;

/*
 * The keep's and the items' jobs, each driven through the client's own ClientPacketHandlers,
 * ClientState and modes against the stand-in: a new character playing (its start gold and bank), the
 * vendor's wares, buying (and a ware it can't afford), selling, the bank's expansion, picking up (a
 * swap, throwing away), equipping and moving into the bank, and using an item (a charge, a
 * consumable). The client is put on the bus in place of the kernel's, so the kernel's loop pumps it;
 * the game is chosen in the kernel's ModeSelectGame, the world enter loads the street and the keep's
 * answer ModeEditChar, which asks for the vendor and the bank and hears the acks as in the game. The
 * test sends what the pages' buttons send, and acts and looks on the game thread.
 */
using System;
using System.Linq;
using BELRIRA;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.Modes.CharEdit;
using BELRIRA.Legacy.Client.Modes.Loading;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;
using BELRIRA.Packets;
using BELRIRA.Packets.Entities;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using BELRIRA.Tests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;
using ItemHandlers = server::BELRIRA.Stubs.ItemHandlers;

namespace CommunityClient.Tests
{
	[Collection("Kernel")]
	public class ItemsTests
	{
		/// <summary>
		/// A new character of a new account playing on a stand-in of its own, with points in the spells given.
		/// </summary>
		internal sealed class Playing : IDisposable
		{
			private readonly GameServer _StandIn = new GameServer(0, () => 42);
			private readonly NetworkTests.ClientSession _Session;
			private readonly ClientPacketHandlers _KernelClient = CoreBusServices.Get<ClientPacketHandlers>();
			private readonly GameKernel _Kernel = CoreBusServices.Get<GameKernel>();
			internal (EItemBuySellAckCode, int, Serial)? Bought, Sold;

			internal Playing(System.Collections.Generic.List<PointAllocation> spells = null)
			{
				_StandIn.Start();
				_Session = new NetworkTests.ClientSession(_StandIn.Port, 42, "keeper", "secret1", true);
				_Session.Until(() => _Session.Response == ELoginAttemptResponseCodes.Success);
				EventSink.ItemBuyAck += OnBought;
				EventSink.ItemSellAck += OnSold;
				CoreBusServices.Register(_Session.Client, true);

				// The modes' views read the packs the patch mode loads and the pointer the login mode sets up.
				Do(() => CoreBusServices.Register(LoginTests.Packs.Value, true));
				Do(() => CoreBusServices.Register<IPointerController>(CoreBusServices.Get<IPointerController>(false) ?? new UiPointerController(), true));
				Do(() => _Kernel.LoadMode(new ModeSelectGame()));
				Until(() => _Kernel.CurrentMode is ModeSelectGame);
				Do(() => ((ModeSelectGame)_Kernel.CurrentMode).SelectGame(GameIDs.Yserbius));
				Until(() => _Kernel.CurrentMode is ModeGallery);
				Serial serial = Serial.Zero;
				GalleryListReceivedHandler listed = p => serial = p.Players[0]?.Serial ?? Serial.Zero;
				EventSink.GalleryListReceived += listed;
				Send(new CmsgGalleryCreate(0, "Keeper", string.Empty, ECharacterRace.Human, ECharacterClass.Knight, ECharacterAlignment.Harmony,
					new byte[4], new ushort[9], spells ?? new System.Collections.Generic.List<PointAllocation>(), new System.Collections.Generic.List<PointAllocation>()));
				Send(new CmsgGalleryList());
				KernelFixture.WaitFor(() => serial.IsValid);
				EventSink.GalleryListReceived -= listed;
				Send(new CmsgGalleryChoose(serial));
				Until(() => _Kernel.CurrentMode is ModeStreet && Player?.GetItem((int)EItemSlot.Bank)?.IsContainer == true);
				Send(new CmsgChangeLocation(EGameMode.InKeep));
				Until(() => Keep?.VendorContainer is GenericItem v && v.IsContainer && v.GetItemsAll().Count() == v.ItemSlotCount && v.GetItemsAll().All(w => w.ClientOnly_HasName));
			}

			private void OnBought(EItemBuySellAckCode ack, int gold, Serial serial) => Bought = (ack, gold, serial);

			private void OnSold(EItemBuySellAckCode ack, int gold, Serial serial) => Sold = (ack, gold, serial);

			internal ClientState State => CoreBusServices.Get<ClientState>();

			internal ModeEditChar Keep => _Kernel.CurrentMode as ModeEditChar;

			internal YsPlayer Player => State?.GetPlayer() as YsPlayer;

			/// <summary>
			/// The items of the player's inventory slots.
			/// </summary>
			internal GenericItem[] Inventory => Enumerable.Range((int)EItemSlot.InventorySheet0, 20).Select(Player.GetItem).Where(i => i != null).ToArray();

			/// <summary>
			/// Runs on the game thread, before a frame's draw, and gives what it gave (what it threw, on this thread).
			/// </summary>
			internal T OnGameThread<T>(Func<T> action)
			{
				T result = default;
				Exception failure = null;
				bool done = false;
				EventSink.DrawHandler once = null;
				once = (batch, totalSeconds) =>
				{
					EventSink.BeforeDraw -= once;
					try { result = action(); }
					catch (Exception x) { failure = x; }
					done = true;
				};
				EventSink.BeforeDraw += once;
				KernelFixture.WaitFor(() => done);
				return failure == null ? result : throw new InvalidOperationException("On the game thread", failure);
			}

			internal void Do(Action action) => OnGameThread(() => { action(); return true; });

			internal void Send(BELRIRA.Core.Network.Packets.SendPacket packet) => Do(() => _Session.Client.Send(packet));

			internal void Until(Func<bool> condition) => KernelFixture.WaitFor(() => OnGameThread(condition));

			/// <summary>
			/// Buys the ware of that name and gives the item bought, in the inventory.
			/// </summary>
			internal GenericItem Buy(string name)
			{
				GenericItem ware = OnGameThread(() => Keep.VendorContainer.GetItemsAll().Single(w => w.Name == name));
				Bought = null;
				Send(new CmsgItemBuy(Serial.Zero, ware.Serial));
				Until(() => Bought != null && (Bought.Value.Item1 != EItemBuySellAckCode.OK || Inventory.Any(i => i.Serial == Bought.Value.Item3 && i.Name == name)));
				return Inventory.FirstOrDefault(i => i.Serial == Bought.Value.Item3);
			}

			public void Dispose()
			{
				Do(() =>
				{
					CoreBusServices.Register(_KernelClient, true);
					State?.Dispose();
					CoreBusServices.Get<ClientAfkHandler>()?.Dispose();
					_Kernel.LoadModeInit();
					CoreBusServices.Unregister<LPKFileSystem>(false);
				});
				KernelFixture.WaitFor(() => _Kernel.CurrentMode is ModeLoading);
				EventSink.ItemBuyAck -= OnBought;
				EventSink.ItemSellAck -= OnSold;
				_Session.Dispose();
				_StandIn.Dispose();
			}
		}

		[Fact]
		public void Buy_TakesTheWaresPriceAndPutsItInTheInventoryOrRefusesWhatTheGoldDoesNotCover()
		{
			using Playing playing = new Playing();
			Assert.Equal(ItemHandlers.StartGold, playing.Keep.Gold);

			GenericItem dagger = playing.Buy("Dagger");
			Assert.Equal((EItemBuySellAckCode.OK, ItemHandlers.StartGold - dagger.BuyAt), (playing.Bought.Value.Item1, playing.Bought.Value.Item2));
			playing.Until(() => playing.Keep.Gold == ItemHandlers.StartGold - dagger.BuyAt && playing.Player.Gold == playing.Keep.Gold);

			Assert.Null(playing.Buy("Plate Armor"));
			Assert.Equal(EItemBuySellAckCode.FailCouldNotAfford, playing.Bought.Value.Item1);
			Assert.Equal(ItemHandlers.StartGold - dagger.BuyAt, playing.Keep.Gold);
		}

		[Fact]
		public void Sell_PaysTheSaleValueAndTakesTheItemFromTheInventory()
		{
			using Playing playing = new Playing();
			GenericItem dagger = playing.Buy("Dagger");

			playing.Send(new CmsgItemSell(dagger.Serial));
			playing.Until(() => playing.Sold != null && playing.Inventory.Length == 0);
			Assert.Equal((EItemBuySellAckCode.OK, ItemHandlers.StartGold - dagger.BuyAt + dagger.SellAt, dagger.Serial), playing.Sold.Value);
			Assert.Equal(playing.Sold.Value.Item2, playing.Keep.Gold);

			playing.Sold = null;
			playing.Send(new CmsgItemSell(dagger.Serial));
			playing.Until(() => playing.Sold != null);
			Assert.Equal(EItemBuySellAckCode.FailError, playing.Sold.Value.Item1);
		}

		[Fact]
		public void BankExpand_AddsSlotsToTheBankItemForItsCostInGold()
		{
			using Playing playing = new Playing();
			GenericItem bank = playing.OnGameThread(() => playing.Player.GetItem((int)EItemSlot.Bank));
			int slots = bank.ItemSlotCount;

			playing.Send(new CmsgBankExpandRequest(true));
			playing.Until(() => bank.ItemSlotCount > slots);
			playing.Until(() => playing.Keep.Gold == ItemHandlers.StartGold - slots * 10);
		}

		[Fact]
		public void EquipAndMove_PutTheHeldItemInAnEquipmentSlotThenInTheBank()
		{
			using Playing playing = new Playing();
			GenericItem cap = playing.Buy("Leather Cap");
			GenericItem Held() => playing.State.PickedUpItem;

			playing.Do(() => EventSink.InvokeItemPickup(cap.Serial));
			playing.Until(() => Held() == cap && playing.Inventory.Length == 0);
			playing.Do(() => EventSink.InvokeItemDrop(playing.Player.Serial, (byte)EItemSlot.Head));
			playing.Until(() => Held() == null && playing.Player.GetItem((int)EItemSlot.Head) == cap);
			Assert.NotNull(playing.OnGameThread(() => new UiEquipment(playing.Player))); // in the frame's own colours

			GenericItem bank = playing.OnGameThread(() => playing.Player.GetItem((int)EItemSlot.Bank));
			playing.Do(() => EventSink.InvokeItemPickup(cap.Serial));
			playing.Until(() => Held() == cap);
			playing.Do(() => EventSink.InvokeItemDrop(bank.Serial, 3));
			playing.Until(() => Held() == null && bank.GetItem(3) == cap && playing.Player.GetItem((int)EItemSlot.Head) == null);
		}

		[Fact]
		public void PickUp_HoldsTheItemADropOnAnotherSwapsThemAndTheHeldOneCanBeThrownAway()
		{
			using Playing playing = new Playing();
			GenericItem dagger = playing.Buy("Dagger"), bow = playing.Buy("Short Bow");
			int bowSlot = playing.OnGameThread(() => playing.Player.GetItemSlotIndex(bow.Serial));
			GenericItem Held() => playing.State.PickedUpItem;

			playing.Do(() => EventSink.InvokeItemPickup(dagger.Serial));
			playing.Until(() => Held() == dagger);
			playing.Do(() => EventSink.InvokeItemDrop(playing.Player.Serial, (byte)bowSlot));
			playing.Until(() => Held() == bow && playing.Player.GetItem(bowSlot) == dagger);

			playing.Do(() => EventSink.InvokeItemDrop(Serial.MinusOne, 0));
			playing.Until(() => Held() == null && playing.Inventory.SequenceEqual(new[] { dagger }));
		}

		[Fact]
		public void Drag_AnItemPressedInOneSlotAndLetGoOverAnEmptyOneOrAnotherItemLandsThere()
		{
			using Playing playing = new Playing();
			GenericItem dagger = playing.Buy("Dagger"), bow = playing.Buy("Short Bow");
			GenericItem Held() => playing.State.PickedUpItem;
			int bowSlot = playing.OnGameThread(() => playing.Player.GetItemSlotIndex(bow.Serial)), emptySlot = bowSlot + 1;

			// The inventory's slots in a UserInterface of the test's own, which is fed the mouse of a drag.
			UserInterface kernelUi = CoreBusServices.Get<UserInterface>();
			InputManager input = new InputManager();
			UserInterface ui = new UserInterface(input);
			UiInventory inventory = null;
			double seconds = 0;
			void Frame(Point at, ButtonState left) => playing.Do(() =>
			{
				CoreBusServices.Register(ui, true);
				try
				{
					inventory ??= ui.ChildAdd(0, 0, UiInventory.CreateInventorySlots(playing.Player, (int)EItemSlot.InventorySheet0, 20, 5, true));
					Vector2 scale = ResolutionInternal.ScaleFactorInput;
					input.Update(seconds += 0.05, true, default, new MouseState((int)(at.X / scale.X), (int)(at.Y / scale.Y), 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
					ui.Update(seconds, 0.05);
				}
				finally { CoreBusServices.Register(kernelUi, true); }
			});
			Point Tile(int slot) => playing.OnGameThread(() => inventory.Children.Single(c => c is FrameClickable && c.ID == slot - (int)EItemSlot.InventorySheet0).AreaScreen.Center);
			void Drag(GenericItem item, int toSlot)
			{
				Frame(Point.Zero, ButtonState.Released);
				Frame(Point.Zero, ButtonState.Released); // the slots and their icons laid out
				Point from = Tile(playing.OnGameThread(() => playing.Player.GetItemSlotIndex(item.Serial))), to = Tile(toSlot);
				Frame(from, ButtonState.Pressed);
				playing.Until(() => playing.State.AllowDropPickedUpItem);
				Frame(to, ButtonState.Pressed);
				Frame(to, ButtonState.Released);
			}

			Drag(dagger, emptySlot);
			playing.Until(() => Held() == null && playing.Player.GetItem(emptySlot) == dagger);
			Drag(dagger, bowSlot);
			playing.Until(() => Held() == bow && playing.Player.GetItem(bowSlot) == dagger);
		}

		[Fact]
		public void Use_TakesACharge_AndUsesUpAConsumable()
		{
			using Playing playing = new Playing();
			GenericItem torch = playing.Buy("Torch");
			int charges = torch.Charges;

			playing.Do(() => EventSink.InvokeItemUse(torch.Serial));
			playing.Until(() => torch.Charges == charges - 1);

			GenericItem draught = playing.Buy("Healing Draught");
			playing.Do(() => EventSink.InvokeItemUse(draught.Serial));
			playing.Until(() => playing.Inventory.SequenceEqual(new[] { torch }));
		}
	}
}
