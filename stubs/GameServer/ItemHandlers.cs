/*
 * The stand-in server's answers about items, for the character playing (ItemStore holds them): what
 * an item is (every serial asked, whole), what a container holds, the keep's vendor and its wares,
 * buying (refused when the ware is not the vendor's, the gold does not cover it or the inventory is
 * full) and selling (what the inventory holds that has a price), picking an item up into the held
 * slot, dropping the held item into a slot of the character or its bank (refused where the client's
 * own checks refuse it: a slot that does not take its type, a class barred from it; the slot's item
 * is held in its place), or away, and using an item (a charge or one of a consumable's stack, used
 * up at none). Each change goes to the client as the contents changes of each container, a removal
 * before an addition, and the character's own update (its gold and slots). A new character gets
 * StartGold and a bank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal static class ItemHandlers
	{
		/// <summary>
		/// The gold a new character starts with, so that the vendor can be tried.
		/// </summary>
		internal const int StartGold = 300;

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_ACTOR_UPDATE_REQUEST, ActorRequest);
			server.Register(OpCodes.CMSG_WORLD_ITEM_CONTENTS, Contents);
			server.Register(OpCodes.CMSG_VENDOR_CONTAINER_REQ, VendorContainer);
			server.Register(OpCodes.CMSG_VENDOR_BUY_ITEM, Buy);
			server.Register(OpCodes.CMSG_VENDOR_SELL_ITEM, Sell);
			server.Register(OpCodes.CMSG_WORLD_PICKUP_ITEM, PickUp);
			server.Register(OpCodes.CMSG_WORLD_DROP_ITEM, Drop);
			server.Register(OpCodes.CMSG_DUNGEON_USE_ITEM, Use);
		}

		/// <summary>
		/// Gives a new character its start gold and its bank (in the bank slot, with BankSlots slots).
		/// </summary>
		internal static void Outfit(GameServer server, Character character)
		{
			character.Gold = StartGold;
			character.Items[(int)EItemSlot.Bank] = server.Items.CreateContainer(character.GameID, "Bank", character.BankSlots).Serial;
		}

		internal static Item Bank(Session session) => session.Server.Items.Get(session.Character.Items[(int)EItemSlot.Bank]);

		/// <summary>
		/// Items whole (or their dynamic part) in the entity update's layout: a 1, the serial, the
		/// game and the options, then the item; a 0 ends the list.
		/// </summary>
		internal static void SendItems(Session session, IEnumerable<Item> items, EItemSerialization options = EItemSerialization.ToPlayerComplete)
		{
			SendPacket update = new SendPacket(OpCodes.SMSG_ACTOR_UPDATE);
			foreach (Item item in items)
			{
				update._Stream.Write((byte)1);
				update._Stream.Write(item.Serial);
				update._Stream.Write7BitInt(item.GameID);
				update._Stream.Write7BitInt((int)options);
				item.Write(update._Stream, options);
			}
			update._Stream.Write((byte)0);
			session.Send(update);
		}

		/// <summary>
		/// The character's inventory slot that holds this serial (0: the first free one), or -1.
		/// </summary>
		internal static int InventorySlot(Character character, int serial)
		{
			return Array.IndexOf(character.Items, serial, (int)EItemSlot.InventorySheet0, EItemSlot.InventoryFinal - EItemSlot.InventorySheet0 + 1);
		}

		/// <summary>
		/// One change of a container's contents (the character's serial for its own slots).
		/// </summary>
		internal static void SendChange(Session session, int container, int item, bool added, int slot = 0)
		{
			SendPacket change = new SendPacket(OpCodes.SMSG_WORLD_ITEM_CONTENTS_CHANGED);
			change._Stream.Write(container);
			change._Stream.Write(item);
			change._Stream.Write(added);
			if (added)
			{
				change._Stream.Write7BitInt(slot);
			}
			session.Send(change);
		}

		/// <summary>
		/// Where the character keeps an item: its own slots or its bank's, and the slot; false when
		/// it keeps none with that serial.
		/// </summary>
		private static bool Find(Session session, int serial, out int container, out int[] slots, out int slot)
		{
			Character character = session.Character;
			Item bank = Bank(session);
			foreach ((int owner, int[] held) in new[] { (character.Serial, character.Items), (bank?.Serial ?? 0, bank?.Slots ?? Array.Empty<int>()) })
			{
				slot = Array.IndexOf(held, serial);
				if (serial != 0 && slot >= 0)
				{
					(container, slots) = (owner, held);
					return true;
				}
			}
			(container, slots, slot) = (0, null, -1);
			return false;
		}

		/// <summary>
		/// CmsgEntityRequest: a 1 and a serial for each item asked, then a 0; the ones it holds, whole.
		/// </summary>
		private static void ActorRequest(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			var items = new List<Item>();
			while (reader.ReadByte() == 1)
			{
				Item item = session.Server.Items.Get(reader.ReadInt());
				if (item != null)
				{
					items.Add(item);
				}
			}
			if (items.Count > 0)
			{
				SendItems(session, items);
			}
		}

		private static void Contents(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			int serial = reader.ReadInt();
			Item container = session.Server.Items.Get(serial);
			if (container?.Slots == null)
			{
				Console.WriteLine($"{session}: contents of {serial:X8}, which is no container.");
				return;
			}
			SendPacket contents = new SendPacket(OpCodes.SMSG_WORLD_ITEM_CONTENTS_ACK);
			contents._Stream.Write(serial);
			contents._Stream.Write7BitInt(container.Slots.Length);
			foreach (int item in container.Slots)
			{
				contents._Stream.Write(item);
			}
			session.Send(contents);
		}

		/// <summary>
		/// The keep's vendor (serial 0) and its game's selling container.
		/// </summary>
		private static void VendorContainer(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			int vendor = reader.ReadInt();
			if (vendor != 0)
			{
				Console.WriteLine($"{session}: vendor {vendor}: the stand-in keeps only the keep's.");
				return;
			}
			SendPacket answer = new SendPacket(OpCodes.SMSG_VENDOR_CONTAINER_SERIAL);
			answer._Stream.Write(vendor);
			answer._Stream.Write(session.Server.Items.Vendor(session.Character.GameID).Serial);
			session.Send(answer);
		}

		private static void BuySellAck(Session session, int code, EItemBuySellAckCode ack, params int[] values)
		{
			SendPacket answer = new SendPacket(code);
			answer._Stream.Write((byte)ack);
			foreach (int value in values)
			{
				answer._Stream.Write(value);
			}
			session.Send(answer);
		}

		/// <summary>
		/// CmsgItemBuy: the vendor and the ware. A copy of the ware goes into the first free
		/// inventory slot for its price.
		/// </summary>
		private static void Buy(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			int vendor = reader.ReadInt(), serial = reader.ReadInt();
			Item ware = vendor == 0 && session.Server.Items.Vendor(character.GameID).Slots.Contains(serial) ? session.Server.Items.Get(serial) : null;
			int slot = InventorySlot(character, 0);
			EItemBuySellAckCode ack = ware == null ? EItemBuySellAckCode.FailError
				: character.Gold < ware.BuyAt ? EItemBuySellAckCode.FailCouldNotAfford
				: slot < 0 ? EItemBuySellAckCode.FailInventoryFull
				: EItemBuySellAckCode.OK;
			Console.WriteLine($"{session}: {character.Name} buys {ware?.Name ?? serial.ToString("X8")}: {ack}, gold {character.Gold - (ack == EItemBuySellAckCode.OK ? ware.BuyAt : 0)}.");
			if (ack != EItemBuySellAckCode.OK)
			{
				BuySellAck(session, OpCodes.SMSG_VENDOR_BUY_ITEM_ACK, ack);
				return;
			}

			Item bought = session.Server.Items.Create(ware.GameID, ware.TemplateIndex);
			character.Gold -= ware.BuyAt;
			character.Items[slot] = bought.Serial;
			SendItems(session, new[] { bought });
			SendChange(session, character.Serial, bought.Serial, true, slot);
			BuySellAck(session, OpCodes.SMSG_VENDOR_BUY_ITEM_ACK, ack, character.Gold, bought.Serial);
			GalleryHandlers.SendActor(session, character, true);
		}

		/// <summary>
		/// CmsgItemSell: an item of the inventory with a price goes for its sale value.
		/// </summary>
		private static void Sell(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			int serial = reader.ReadInt();
			int slot = InventorySlot(character, serial);
			Item item = serial != 0 && slot >= 0 ? session.Server.Items.Get(serial) : null;
			Console.WriteLine($"{session}: {character.Name} sells {item?.Name ?? serial.ToString("X8")}, gold {character.Gold + (item?.SellAt > 0 ? item.SaleValue : 0)}.");
			if (item == null || item.SellAt <= 0)
			{
				BuySellAck(session, OpCodes.SMSG_VENDOR_SELL_ITEM_ACK, EItemBuySellAckCode.FailError);
				return;
			}

			character.Gold += item.SaleValue;
			character.Items[slot] = 0;
			session.Server.Items.Delete(item);
			SendChange(session, character.Serial, serial, false);
			BuySellAck(session, OpCodes.SMSG_VENDOR_SELL_ITEM_ACK, EItemBuySellAckCode.OK, serial, character.Gold);
			GalleryHandlers.SendActor(session, character, true);
		}

		/// <summary>
		/// CmsgDungeonPickupItem: the serial and the amount. An item the character keeps goes whole
		/// into the held slot, when that is free.
		/// </summary>
		private static void PickUp(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			int serial = reader.ReadInt();
			reader.Read7BitInt();
			bool found = Find(session, serial, out int container, out int[] slots, out int slot);
			Item item = found && slot != (int)EItemSlot.PickedUp && character.Items[(int)EItemSlot.PickedUp] == 0 ? session.Server.Items.Get(serial) : null;
			if (item != null)
			{
				slots[slot] = 0;
				character.Items[(int)EItemSlot.PickedUp] = serial;
				SendChange(session, container, serial, false);
				SendChange(session, character.Serial, serial, true, (int)EItemSlot.PickedUp);
			}

			Console.WriteLine($"{session}: {character.Name} picks up {session.Server.Items.Get(serial)?.Name ?? serial.ToString("X8")}: {(item != null ? "held" : "refused")}.");
			SendPacket ack = new SendPacket(OpCodes.SMSG_WORLD_PICKUP_ITEM_ACK);
			ack._Stream.Write(serial);
			ack._Stream.Write7BitInt((int)(item != null ? EItemPickupResponse.Success : EItemPickupResponse.Failure));
			ack._Stream.Write7BitInt(item?.StackCurrent ?? 0);
			session.Send(ack);
		}

		/// <summary>
		/// Whether the character's own slot takes the item, as YsItem.CanPlaceInThisSlot and the
		/// class check of ClientState's drop decide it.
		/// </summary>
		private static bool Takes(Character character, Item item, int slot)
		{
			if (slot <= (int)EItemSlot.EquipmentFinal && (item.ClassesBarred & (1 << character.Class)) != 0)
			{
				return false;
			}
			switch ((EItemSlot)slot)
			{
				case EItemSlot.Head: return item.ItemType == EItemType.Helm;
				case EItemSlot.Chest: return item.ItemType == EItemType.Armor;
				case EItemSlot.MainHand: return item.ItemType == EItemType.CloseMelee || item.ItemType == EItemType.FarMelee || item.ItemType == EItemType.Ranged;
				case EItemSlot.OffHand: return item.ItemType == EItemType.Shield;
				case EItemSlot.Trinket0:
				case EItemSlot.Trinket1:
				case EItemSlot.Trade:
					return true;
				default: return slot >= (int)EItemSlot.InventorySheet0 && slot < (int)EItemSlot.Count;
			}
		}

		/// <summary>
		/// CmsgDungeonDropItem: the target (the character, its bank, or -1 to throw it away) and the
		/// slot. The held item goes there; the item that was there is held in its place.
		/// </summary>
		private static void Drop(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			int target = reader.ReadInt(), slot = reader.ReadByte();
			int held = character.Items[(int)EItemSlot.PickedUp];
			Item item = session.Server.Items.Get(held);
			Item bank = Bank(session);
			int[] slots = target == character.Serial ? character.Items : target == bank?.Serial ? bank.Slots : null;
			EItemPickupResponse response;
			if (item == null || (target != -1 && slots == null))
			{
				response = EItemPickupResponse.Failure;
			}
			else if (target == -1)
			{
				character.Items[(int)EItemSlot.PickedUp] = 0;
				session.Server.Items.Delete(item);
				SendChange(session, character.Serial, held, false);
				response = EItemPickupResponse.Trashed;
			}
			else if (slot >= slots.Length || (slots == character.Items && !Takes(character, item, slot)))
			{
				response = EItemPickupResponse.Failure;
			}
			else
			{
				int occupant = slots[slot];
				character.Items[(int)EItemSlot.PickedUp] = occupant;
				slots[slot] = held;
				SendChange(session, character.Serial, held, false);
				if (occupant != 0)
				{
					SendChange(session, target, occupant, false);
				}
				SendChange(session, target, held, true, slot);
				if (occupant != 0)
				{
					SendChange(session, character.Serial, occupant, true, (int)EItemSlot.PickedUp);
				}
				response = EItemPickupResponse.Success;
			}
			Console.WriteLine($"{session}: {character.Name} drops {item?.Name ?? "nothing"} at {target:X8} slot {slot}: {response}.");

			SendPacket ack = new SendPacket(OpCodes.SMSG_WORLD_DROP_ITEM_ACK);
			ack._Stream.Write(target);
			ack._Stream.Write((short)response);
			session.Send(ack);
		}

		/// <summary>
		/// CmsgDungeonUseItem: an item the character keeps. One with charges uses one; a consumable
		/// uses one of its stack; either is used up at none. The item's charges and stack (or its
		/// removal), the character's update and a message go back.
		/// </summary>
		private static void Use(Session session, PacketReader reader)
		{
			if (session.RequireCharacter())
			{
				Use(session, reader.ReadInt());
			}
		}

		/// <summary>
		/// Uses the character's item as CmsgDungeonUseItem does (a battle's item action too); false
		/// when nothing happens.
		/// </summary>
		internal static bool Use(Session session, int serial)
		{
			Character character = session.Character;
			Item item = Find(session, serial, out int container, out int[] slots, out int slot) ? session.Server.Items.Get(serial) : null;
			bool usable = item != null && ((item.MaxCharges > 0 && item.Charges > 0) || item.ItemType == EItemType.Consumable);
			Console.WriteLine($"{session}: {character.Name} uses {item?.Name ?? serial.ToString("X8")}: {(usable ? "used" : "nothing happens")}.");
			if (!usable)
			{
				ChatHandlers.Send(session, EMessageType.Flavor, string.Empty, "Nothing happens.", -1);
				return false;
			}

			if (item.MaxCharges > 0)
			{
				item.Charges--;
			}
			else
			{
				item.StackCurrent--;
			}
			if (item.MaxCharges > 0 ? item.Charges > 0 : item.StackCurrent > 0)
			{
				SendItems(session, new[] { item }, EItemSerialization.ToPlayerDynamic);
			}
			else
			{
				slots[slot] = 0;
				session.Server.Items.Delete(item);
				SendChange(session, container, serial, false);
			}
			GalleryHandlers.SendActor(session, character, true);
			ChatHandlers.Send(session, EMessageType.Flavor, string.Empty, $"You use the {item.Name}.", -1);
			return true;
		}
	}
}
