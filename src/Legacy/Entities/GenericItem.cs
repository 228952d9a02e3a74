/*
 * Defines the shared base for game items: the static and per-instance item data, a slot array that
 * makes an item a container when it has slots, and stack counting. The client fills a container by
 * asking the server for its contents and then loading the returned serials into slots, resolving
 * each through the client state. Deserialize reads up to three sections in a fixed order, picked
 * by the serialization type: a versioned save-file preamble, static template data, then dynamic
 * charges and stack count. Items sort by Serial.
 */
namespace BELRIRA.Legacy.Entities
{
	using Client;
	using Core;
	using Core.Meta;
	using Core.Network;
	using BELRIRA.Packets.Entities;
	using Legacy.Assets.Constants;
	using Legacy.Assets.Items;
	using Legacy.Assets.Skills;
	using Legacy.Systems;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
    using System.Linq;

	internal abstract class GenericItem : IEntity, IHasItems
	{
		#region Client Side
		#region Container
		/// <summary>
		/// A new item's Name is empty, because the constructor runs after the DefaultName
		/// initializer and replaces it, so this stays false until a static-data read supplies a
		/// name.
		/// </summary>
		public bool ClientOnly_HasName
			=> false == string.IsNullOrEmpty(this.Name);

		public bool ClientOnly_Container_HasRequestedItems { get; private set; }

		/// <summary>
		/// The flag is set before the request is sent, so it reads true even while the server's
		/// reply has not yet arrived.
		/// </summary>
		public void ClientOnly_Container_RequestContents()
		{
			this.ClientOnly_Container_HasRequestedItems = true;
			BELRIRA.CoreBusServices.Get<BELRIRA.Legacy.Client.ClientPacketHandlers>(true).Send(new BELRIRA.Packets.Entities.CmsgItemContentsRequest(this.Serial));
		}

		/// <summary>
		/// Fills slots in order from the serial array, with a zero serial clearing its slot and any
		/// other serial resolved through the client state. Serials past ItemSlotCount are dropped,
		/// and slots past the end of the array keep their current items.
		/// </summary>
		public void ClientOnly_Container_SetContents(
			BELRIRA.Legacy.Client.ClientState state,
			BELRIRA.Serial[] contents)
		{
			for (var i = 0; i < contents.Length; ++i)
			{
				if (i >= this.ItemSlotCount)
					break;
				if (contents[i] == BELRIRA.Serial.Zero)
					this.__Items[i] = null;
				else
					this.__Items[i] = state.GetItem(contents[i], BELRIRA.Legacy.Systems.GameSafe.GameID);
			}
		}
		#endregion

		/// <summary>
		/// An out-of-range slot is ignored silently rather than throwing.
		/// </summary>
		internal void ClientOnly_SetItem(int slot, GenericItem item)
		{
			if (slot < 0 || slot >= this.ItemSlotCount)
				return;
			this.__Items[slot] = item;
		}

		/// <summary>
		/// Every slot holding the serial is cleared, not just the first match.
		/// </summary>
		internal void ClientOnly_RemoveItem(BELRIRA.Serial serial)
		{
			for (var i = 0; i < this.__Items.Length; ++i)
				if (this.__Items[i]?.Serial == serial)
					this.__Items[i] = null;
		}
		#endregion
		#region Server Side

		/// <summary>
		/// The body runs after the property initializers, so Serial replaces the (Serial)0 default
		/// and Name ends up empty rather than DefaultName.
		/// </summary>
		public GenericItem(BELRIRA.Serial serial)
		{
			this.Serial = serial;
			this.Name = string.Empty;
		}

		public void Delete()
		{
		}

		protected virtual void SerializeToServerSaveFile(BELRIRA.Core.IO.IWriter writer)
		{ }

		protected virtual void DeserializeFromServerSaveFile(BELRIRA.Core.IO.IReader reader, int version)
		{ }
		#endregion

		#region ItemData
		public BELRIRA.Serial Serial
		{ get; private set; } = (BELRIRA.Serial)0;

		private GenericItem[] __Items;

		public const string DefaultName = "Generic Item";

		public virtual string Name
		{ get; private set; } = DefaultName;

		public virtual int GameID
			=> 0;
		public virtual int TemplateIndex
		{ get; set; }
		public virtual int UseIndex(int gameID)
			=> TemplateIndex;
		public virtual BELRIRA.Legacy.Assets.Constants.EItemQuality Quality
		{ get; protected set; }
		public const int DefaultIconFile = 0;
		public virtual int IconFile
		{ get; private set; }
		public virtual int IconIndex
		{ get; private set; }
		public virtual BELRIRA.Legacy.Assets.Constants.ELegacySound SoundOnUse
		{ get; private set; }
		public virtual int BuyAt
		{ get; private set; }
		public virtual int SellAt
		{ get; private set; }
		/// <summary>
		/// Scales the sell price by the remaining charges. For example, SellAt 100 with 3 of 4
		/// charges gives 100 * 0.75 = 75. MaxCharges 0 means the item has no charges, so the full
		/// SellAt is used.
		/// </summary>
		public int SaleValue
			=> (int)(this.SellAt * ((this.MaxCharges == 0) ? 1f : ((float)this.Charges / (float)this.MaxCharges)));
		public virtual bool CanUseWhenDead
		{ get; private set; }
		public virtual bool CanTrade
		{ get; private set; }
		public virtual int MaxCharges
		{ get; private set; }
		public virtual string AlternateUseText
		{ get; private set; }
		public virtual int StackMax
		{ get; private set; } = 1;
		public virtual int HealthMaxMod
		{ get; private set; }
		public virtual int ManaMaxMod
		{ get; private set; }
		public virtual int CharLevelRequirement
		{ get; private set; }
		public virtual int Palette
		{ get; private set; }
		public virtual int Charges
		{ get; set; }
		public const int MAX_CONTAINER_SLOT_COUNT = 100;
		#endregion

		#region Serialization
		/// <summary>
		/// Marker that ReadSerializationVersionIfPresent looks for ahead of the version number in a
		/// save file.
		/// </summary>
		private const ushort SerializationVersionHeader = 0xA5ED;
		protected const int SerializationCurrentVersion = 7;
		// Explicit version AND stackcurrent (read/written before the itemdata serialization)
		protected const int SerializationVersionWithExplicitVersionAndStack = 1;
		// Moved explicit version and stackcurrent into the serialization/deserialization methods
		protected const int SerializationVersionWithExplicitVersionAndStackInline = 2;
		// Didn't change how it serialized, but bumped the version for those that played up to this time
		protected const int SerializationVersionWithMedievaDefName = 4;
		// Change the preamble to detect for the version header, and write the version, instead of
		// using a magic number when the version is unknown for calculating on the fly. This was done because
		// the actual version for some items released for a short period of time will be different
		protected const int SerializationVersionWithMedievaDefExtended = 5;
		// Serialized item count earlier in the file so that payloads don't have to be serialized over and over
		protected const int SerializationVersionContainer = 6;
		// serialize the palette if there's a templated item override (ie: item that has enchants)
		protected const int SerializationVersionTemplatedItemsHaveDataOverride = 7;
		#endregion

		#region Container
		public virtual int ItemSlotCount
		{
			get
			{
				return this.__Items?.Length ?? 0;
			}
			// Resizes the slot array while keeping the leading items. Shrinking discards items in
			// the removed trailing slots.
			set
			{
                int requestedCount = value;
                GenericItem[] newItems;

                // This compares the unclamped request, and with no array yet the comparison is
                // false, so setting 0 still creates an empty array.
                if (requestedCount == this.__Items?.Length)
					return;

				// Clamps the count to 0..MAX_CONTAINER_SLOT_COUNT, so a request of 150 yields 100
				// slots.
				if (value < 0)
					value = 0;
				if (value > GenericItem.MAX_CONTAINER_SLOT_COUNT)
					value = GenericItem.MAX_CONTAINER_SLOT_COUNT;
				newItems = new GenericItem[value];
				if (this.__Items != null)
					for (var i = 0; i < this.__Items.Length && i < newItems.Length; ++i)
						newItems[i] = this.__Items[i];
				this.__Items = newItems;
			}
		}

		public virtual GenericItem GetItem(int slot)
		{
			if (slot < 0 || slot >= this.ItemSlotCount)
				return null;
			return this.__Items[slot];
		}

		/// <summary>
		/// A slot holding an item that is not a T makes the cast throw InvalidCastException rather
		/// than return null.
		/// </summary>
		public virtual T GetItem<T>(int slot)
			where T : GenericItem
		{
			if (slot < 0 || slot >= this.ItemSlotCount)
				return null;
			return (T)this.__Items[slot];
		}

		/// <summary>
		/// Yields occupied slots in slot order, then the container itself last when includeThis is
		/// set. It does not descend into nested containers.
		/// </summary>
		public virtual IEnumerable<GenericItem> GetItemsAll(bool includeThis = false)
		{
			for (var i = 0; i < this.ItemSlotCount; ++i)
			{
				var item = this.__Items[i];
				if (item != null)
					yield return item;
			}
			if (includeThis)
				yield return this;
		}

		public virtual IEnumerable<T> GetItemsAll<T>(bool includeThis = false)
			where T : GenericItem
		{
			foreach (var item in this.GetItemsAll(includeThis))
				if (item is T returnMe)
					yield return returnMe;
		}

		/// <summary>
		/// Returns the first matching slot, or -1 if no slot holds the serial.
		/// </summary>
		public virtual int GetItemSlotIndex(BELRIRA.Serial serial)
		{
			for (var i = 0; i < this.__Items.Length; ++i)
				if (this.__Items[i]?.Serial == serial)
					return i;
			return -1;
		}

		/// <summary>
		/// A null slot array makes the comparison null &gt; 0, which is false.
		/// </summary>
		public virtual bool HasItemBySerial(BELRIRA.Serial serial)
			=> this.__Items?.Where(d => d?.Serial == serial).Count() > 0;
		#endregion

		public virtual bool CanBuy
			=> this.BuyAt > 0;
		public bool CanSell
			=> this.SellAt > 0;

		public bool CanStack
			=> this.StackMax > 1;
		public virtual bool CanLift
			=> true;
		public int StackCurrent
		{
			get
			{
				return this._StackCurrent;
			}
			// A value of zero or less empties the stack and calls Delete. Values above StackMax
			// are clamped, so with StackMax 20, setting 35 stores 20.
			set
			{
				if (value <= 0)
				{
					this._StackCurrent = 0;
					this.Delete();
					return;
				}
				if (value > this.StackMax)
				{
					this._StackCurrent = this.StackMax;
					return;
				}
				this._StackCurrent = value;
			}
		}
		private int _StackCurrent = 1;
		public bool IsStack
			=> this.StackCurrent > 1;

		#region Containers
		public bool IsContainer
			=> this.ItemSlotCount > 0;
		#endregion

		#region Equipment
		public virtual bool CanPlaceInThisSlot(IHasItems container, BELRIRA.Legacy.Assets.Constants.EItemSlot slot)
			=> false;
		public virtual bool IsEquipment
			=> false;
		#endregion
		public virtual bool IsEquipmentForThisSlot(BELRIRA.Legacy.Assets.Constants.EItemSlot slot)
			=> false;

		public virtual BELRIRA.Legacy.Assets.Constants.EItemUseResponse CanUse(GenericPlayer player, bool checkPlayerDead)
			=> BELRIRA.Legacy.Assets.Constants.EItemUseResponse.FailUnknownError;

		#region Skills
		public virtual bool IsUsableInCombat(int gameID)
			=> false;
		public virtual bool IsUsableOutOfCombat(int gameID)
			=> false;
		#endregion

		#region CallbackHandlers
		public virtual bool TryGetSkillUsable(int gameID, out bool isSpell, out BELRIRA.Legacy.Assets.Skills.ISkillData skillData, out int skillLevelZeroIndexed)
		{
			isSpell = false;
			skillData = null;
			skillLevelZeroIndexed = 0;
			return false;
		}
		#endregion
		#region Sorting
		/// <summary>
		/// Accepts null or any IEntity. Any other object throws ArgumentException.
		/// </summary>
		public int CompareTo(object other)
		{
			if (other is null || other is IEntity)
				return this.CompareTo(other as IEntity);
			throw new ArgumentException();
		}

		/// <summary>
		/// Orders by Serial, and a null other returns -1 so this entity sorts before it.
		/// </summary>
		public int CompareTo(IEntity other)
		{
			if (other is null)
				return -1;
			return this.Serial.CompareTo(other.Serial);
		}
		#endregion

		/// <summary>
		/// The save-file branch replaces the version argument with the one read from the stream.
		/// The other two branches test flags, so one call can read both the static and dynamic
		/// sections.
		/// </summary>
		public virtual void Deserialize(BELRIRA.Core.IO.IReader reader, BELRIRA.Legacy.Assets.Constants.EItemSerialization serializationType, int version)
		{
			// This needs an exact match, not a flag test, so a type combining ToServerSaveFile
			// with other flags skips the save-file preamble.
			if (serializationType == EItemSerialization.ToServerSaveFile)
			{
				version = this.ReadSerializationVersionIfPresent(reader);
				this.DeserializeFromServerSaveFile(reader, version);
			}
			if (serializationType.HasFlag(EItemSerialization.ToPlayerStatic))
			{
				this.Name					= reader.ReadAsciiPrefix();
				this.TemplateIndex			= reader.Read7BitInt();
				this.Quality				= (EItemQuality)reader.Read7BitInt();
				this.IconFile				= reader.Read7BitInt();
				this.IconIndex				= reader.Read7BitInt();
				this.SoundOnUse				= (ELegacySound)reader.Read7BitInt();
				this.BuyAt					= reader.Read7BitInt();
				this.SellAt					= reader.Read7BitInt();
				this.CanUseWhenDead			= reader.ReadBool();
				this.CanTrade				= reader.ReadBool();
				this.Palette				= reader.Read7BitInt();
				this.AlternateUseText		= reader.ReadAsciiPrefix();
				this.MaxCharges				= reader.Read7BitInt();
				this.StackMax				= reader.Read7BitInt();
				this.CharLevelRequirement	= reader.Read7BitInt();
				this.HealthMaxMod			= reader.Read7BitInt();
				this.ManaMaxMod				= reader.Read7BitInt();
				this.ItemSlotCount			= reader.Read7BitInt();
			}
			// This runs after the static block, so when both sections are read, the StackCurrent
			// clamp uses the StackMax just loaded.
			if (serializationType.HasFlag(EItemSerialization.ToPlayerDynamic))
			{
				this.Charges				= reader.Read7BitInt();
				this.StackCurrent			= reader.Read7BitInt();
			}
		}

		/// <summary>
		/// Peeks for the header. If it is absent, the reader is rewound so the bytes can be read as
		/// data, and version 0 is reported.
		/// </summary>
		private int ReadSerializationVersionIfPresent(BELRIRA.Core.IO.IReader reader)
		{
			var preamblePosition = reader.Position;
            if (reader.ReadUShort() != GenericItem.SerializationVersionHeader)
			{
				reader.Position = preamblePosition;
				// we're dealing with an old version of the file
				return 0;
			}
			return reader.Read7BitInt();
		}
	}
}
