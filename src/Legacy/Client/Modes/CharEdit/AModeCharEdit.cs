/*
 * Shared base for the character screen modes: it holds the editable character state that the view
 * reads and writes, and it relays shop trades to the server. The constructor subscribes to buy and
 * sell acknowledgements. OnInitialize creates the view and starts music, and OnDispose disposes
 * the view and unsubscribes, so the view must exist before any acknowledgement arrives. Done and
 * cancel clicks from the view route to OnDone and OnCancel, which derived modes supply. Buy and
 * sell requests go out as packets, and their results come back through the handlers, which update
 * Gold and the view.
 */
using System.Collections.Generic;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Packets.Entities;

namespace BELRIRA.Legacy.Client.Modes.CharEdit
{
	internal abstract class AModeCharEdit : AMode
	{
		#region Fields

		internal readonly int GameID;
		/// <summary>
		/// True for a new character; it decides whether PresetName becomes the starting name and
		/// which music plays.
		/// </summary>
		internal readonly bool IsCharacterCreation;
		/// <summary>
		/// May be null; it is used only when creating a character.
		/// </summary>
		internal readonly string PresetName;

		internal int Level;
		internal int Gold;
		internal int Experience, ExpAtNextLevel;
		
		internal ECharacterRace IdentityRace;
		internal ECharacterClass IdentityClass;
		internal ECharacterAlignment IdentityAlignment;

		/// <summary>
		/// Current attribute values, plus the pool of unspent points and how many of them this
		/// session has used.
		/// </summary>
		internal int AttributeStrength, AttributeDefense, AttributeAgility, AttributeInitiative, AttributeDexterity, AttributeHealth, AttributeMana, AttributePoints, AttributePointsSpent;
		/// <summary>
		/// Per-attribute caps, set from the server's entry packet in the edit mode.
		/// </summary>
		internal short StrengthMax, DefenseMax, AgilityMax, InitiativeMax;
		internal int SpellPoints;
		internal int SpellPointsSpent;
		internal int SkillPoints;
		internal int SkillPointsSpent;
		
		internal string IdentityName = string.Empty;
		internal string IdentityEpithet = string.Empty;
		/// <summary>
		/// Four allocation counts, sent as they stand in both the create and the update packets.
		/// </summary>
		internal byte[] AttributePointAllocations = new byte[4];
		/// <summary>
		/// Nine appearance slots, sent whole in both the create and the update packets.
		/// </summary>
		internal ushort[] Appearance = new ushort[9];
		/// <summary>
		/// Entries carry the index, the current level and the points added this session, and both
		/// lists go out in the create and update packets.
		/// </summary>
		internal List<PointAllocation> Spells = new List<PointAllocation>();
		internal List<PointAllocation> Skills = new List<PointAllocation>();

		#endregion

		/// <summary>
		/// Fetched from client state on every call rather than cached.
		/// </summary>
		internal GenericPlayer GetPlayer() => CoreBusServices.Get<ClientState>().GetPlayer();
		protected UiViewCharEdit View { get; private set; }

		protected AModeCharEdit(int gameID, bool asCharacterCreation, string createExistingName = null)
		{
			this.GameID = gameID;
			this.IsCharacterCreation = asCharacterCreation;
			this.PresetName = createExistingName;

			// Only creation seeds the name from the preset; a null or empty preset leaves the
			// empty string.
			if (this.IsCharacterCreation && !string.IsNullOrEmpty(this.PresetName))
			{
				this.IdentityName = this.PresetName;
			}

			// Released in OnDispose, so a derived OnDispose must call the base to drop these
			// subscriptions.
			EventSink.ItemBuyAck += this.EventSink_ItemBuyAck;
			EventSink.ItemSellAck += this.EventSink_ItemSellAck;
		}

		protected override void OnInitialize()
		{
			// The view gets callbacks for done, cancel, buy and sell; this mode owns it and
			// disposes it in OnDispose.
			this.View = CoreBusServices.Get<UserInterface>().ChildAdd<UiViewCharEdit>(new UiViewCharEdit(this, this.Done_OnClick, this.Cancel_OnClick, this.BuyItem, this.SellItem));

			if (this.IsCharacterCreation)
			{
				CoreBusServices.Get<AudioService>().PlayMusicExact("Audio\\Legacy\\128-Theme.mp3", true);
			}
			else
			{
				CoreBusServices.Get<AudioService>().PlayMusicGame("128-Keep.mp3", false);
			}
		}

		protected override void OnDispose()
		{
			this.View.Dispose();

			EventSink.ItemBuyAck -= this.EventSink_ItemBuyAck;
			EventSink.ItemSellAck -= this.EventSink_ItemSellAck;
		}

		/// <summary>
		/// Sealed and empty, so no character screen does per-frame work and derived modes cannot
		/// add any.
		/// </summary>
		protected sealed override void OnUpdate(double totalSeconds, double frameSeconds) { }

		protected abstract void OnDone();
		protected virtual void OnCancel() { }

		private void EventSink_ItemBuyAck(EItemBuySellAckCode ackCode, int gold, Serial boughtItemSerial)
		{
			if (ackCode == EItemBuySellAckCode.OK)
			{
				CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Coins_Bag_1);

				GenericPlayer player = CoreBusServices.Get<ClientState>().GetPlayer();
				GenericItem itemBought = CoreBusServices.Get<ClientState>().GetItem(boughtItemSerial);

				// The gold argument is the server's new total; it replaces the local value instead
				// of adjusting it.
				this.Gold = gold;
				this.View.UpdateGoldLabel(this.Gold);

				// If the item is missing from client state or has no name, the generic thank-you
				// is shown.
				if (itemBought?.ClientOnly_HasName == true)
				{
					this.View.ShowMessage("Thank you for buying a " + itemBought.Name + ".");
				}
				else
				{
					this.View.ShowMessage("Thank you for buying that item.");
				}

			}
			else
			{
				string showErrorMsg = null;

				switch (ackCode)
				{
					case EItemBuySellAckCode.FailError:
						showErrorMsg = "You can't buy that item.";
						break;
					case EItemBuySellAckCode.FailCouldNotAfford:
						showErrorMsg = "You can't afford that item.";
						break;
					case EItemBuySellAckCode.FailInventoryFull:
						showErrorMsg = "Your inventory is full!";
						break;
					// Any other non-OK code gets a generic error.
					default:
						showErrorMsg = "An unknown error occured when buying that item.";
						break;
				}

				this.View.ShowError(showErrorMsg);
			}
		}

		private void EventSink_ItemSellAck(EItemBuySellAckCode ackCode, int gold, Serial itemSoldSerial)
		{
			if (ackCode == EItemBuySellAckCode.OK)
			{
				CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Coins_Bag_2);

				this.Gold = gold;
				// The sell table is keyed by the int form of the serial, matching SellItem's int
				// parameter.
				this.View.RemoveItemFromSellTable((int)itemSoldSerial);
				this.View.UpdateGoldLabel(this.Gold);

				GenericPlayer player = CoreBusServices.Get<ClientState>().GetPlayer();
				// The item is removed from the player's local inventory before the name lookup,
				// which queries client state rather than the player.
				player.ClientOnly_RemoveItem(itemSoldSerial);
				GenericItem itemSold = CoreBusServices.Get<ClientState>().GetItem(itemSoldSerial);

				if (itemSold?.ClientOnly_HasName == true)
				{
					this.View.ShowMessage("I'm sure I can find a use for this " + itemSold.Name + ".");
				}
				else
				{
					this.View.ShowMessage("I'm sure I can find a use for this.");
				}
			}
			else
			{
				// Every sell failure shows this one message, whatever the code.
				this.View.ShowError("You can't sell that item.");
			}
		}

		private void Cancel_OnClick()
		{
			this.OnCancel();
		}

		private void Done_OnClick()
		{
			this.OnDone();
		}
		private void BuyItem(Serial vendorSerial, Serial itemSerial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgItemBuy(vendorSerial, itemSerial));
		}

		/// <summary>
		/// The view passes an int, which is cast back to Serial for the packet.
		/// </summary>
		private void SellItem(int itemSerial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgItemSell((Serial)itemSerial));
		}
	}
}
