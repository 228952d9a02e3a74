/*
 * Defines the shared base for player characters. It holds a fixed array of item slots indexed by
 * EItemSlot, health and mana clamped to configured limits, and a name and epithet limited to
 * MaxNameEpithetLength characters. The public setters funnel changes through AddNextUpdate with
 * the section that changed. Serialize and Deserialize handle the ECharacterSerialization sections
 * in the same fixed order, so both sides must pass matching flags. ServerOnly adds a header and
 * version at the front and guild data at the end. On the client, slot contents arrive as serials
 * that FindItem resolves through the client state.
 */
namespace BELRIRA.Legacy.Entities
{
	using Assets.Constants;
	using Client;
	using Core;
	using Core.Meta;
	using Core.Network;
	using Legacy.Assets.Items;
	using Legacy.Assets.Skills;
	using System;
	using System.Collections.Generic;
    using System.Linq;

	internal abstract class GenericPlayer : IMobile, IHasItems
	{
		public const int MinNameLength = 2;
		public const int MaxNameEpithetLength = 12;

		#region Client side
		/// <summary>
		/// Bounds-checks against EItemSlot.Count, which is the array's length, and ignores
		/// out-of-range slots.
		/// </summary>
		internal void ClientOnly_SetItem(int slot, GenericItem item)
		{
			if (slot < 0 || slot >= (int)BELRIRA.Legacy.Assets.Constants.EItemSlot.Count)
				return;
			this.__Items[slot] = item;
		}

		/// <summary>
		/// Clears every slot holding the serial, not just the first one.
		/// </summary>
		internal void ClientOnly_RemoveItem(BELRIRA.Serial serial)
		{
			for (var i = 0; i < this.__Items.Length; ++i)
				if (this.__Items[i]?.Serial == serial)
					this.__Items[i] = null;
		}
		#region Players
		/// <summary>
		/// An invalid serial, such as an empty slot written as zero, yields null without a
		/// client-state lookup.
		/// </summary>
		private static GenericItem FindItem(BELRIRA.Serial serial, int gameID)
		{
			if (serial.IsValid == false)
				return null;
			return BELRIRA.CoreBusServices.Get<BELRIRA.Legacy.Client.ClientState>(true).GetItem(serial, gameID);
		}
		#endregion

		#region Monsters
		/// <summary>
		/// The default reports no usable skill, with a Self target and no description.
		/// </summary>
		public virtual bool ClientOnly_CanUseSkill(
			int skillID, bool isSpell, bool isCombat,
			out BELRIRA.Legacy.Assets.Constants.ETypeOfTarget targetType,
			out string description)
		{
			targetType = BELRIRA.Legacy.Assets.Constants.ETypeOfTarget.Self;
			description = null;
			return false;
		}
		#endregion

		/// <summary>
		/// Builds a line-broken identity string: "Name&lt;br/&gt;Epithet", followed by
		/// "&lt;br/&gt;" and the guild title only when the title is non-empty.
		/// </summary>
		public virtual string ClientOnly_GetIdentityString()
		{
			var guild = string.IsNullOrEmpty(this.GuildFullTitle) ? string.Empty : "<br/>" + this.GuildFullTitle;
			return this.Name + "<br/>" + this.Epithet + guild;
		}
		#endregion
		#region server Side
		private void OnDeath()
		{
		}
		internal void AddNextUpdate(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization sections)
		{
		}
		protected ECharacterSerialization _NextUpdate;
		#endregion
		#region ItemData
		public virtual int GameID
			=> 0;
		public virtual byte ChatColor
			=> Byte.MaxValue;
		public virtual string GuildCharacterDescription
			=> string.Empty;

		public virtual int MagicFind
			=> 0;
		public Serial Serial
		{ get; private set; }

		public bool IsMonster
			=> false;

		public string Name
		{
			get
			{
				return this._Name;
			}
			// Null values and names shorter than MinNameLength are ignored, leaving the old name
			// in place. Longer names are cut to MaxNameEpithetLength, so a 15-character name keeps
			// its first 12.
			set
			{
				if (value is null || value.Length < GenericPlayer.MinNameLength)
					return;
				if (value.Length > GenericPlayer.MaxNameEpithetLength)
					value = value.Substring(0, GenericPlayer.MaxNameEpithetLength);
				this._Name = value;
			}
		}

		public string NameWithSpecificCount(int count, bool showNumber)
			=> this.Name;

		public string NameWithAdditionalCount(int count)
			=> this.Name;

		public int Count
			=> 1;
		public string NamePossessive
			=> this.Name + "'s";
		private string _Name;
		public string Epithet
		{
			get
			{
				return this._Epithet;
			}
			// Only null is rejected, so an empty epithet is allowed. Long values are truncated
			// like Name.
			set
			{
				if (value is null)
					return;
				if (value.Length > GenericPlayer.MaxNameEpithetLength)
					value = value.Substring(0, GenericPlayer.MaxNameEpithetLength);
				this._Epithet = value;
			}
		}

		public bool IsPlural
			=> false;

		public bool IsPluralWithAdditionalCount(int count)
			=> false;

		private string _Epithet;

		public EGameMode GameMode
		{ get; protected set; }

		public EDungeonStatus DungeonStatus
		{ get; protected set; }

		public bool IsAfk
		{ get; protected set; }

		public virtual ushort[] Appearance
			=> null;

		public virtual byte AppearanceHalo
		{ get; private set; }

		public virtual int AchievementPointsCharacter
		{ get; set; }
		public virtual int AchievementPointsAccount
		{ get; set; }
		#region Health/Mana
		[CanModify]
		public virtual int HealthCurrent
		{
			get => this._HealthCurrent;
			// Reads IsDead before the change, so OnDeath fires only when the health moves from
			// above zero to zero. Values are clamped to 0..HealthMax, so 150 with HealthMax 100
			// stores 100 and -5 stores 0.
			set
			{
				var preDeath = this.IsDead;
				AddNextUpdate(ECharacterSerialization.StatePublic);
				this._HealthCurrent = FloorZeroMax(value, HealthMax);
				if (preDeath == false && this.IsDead)
					this.OnDeath();
			}
		}
		public virtual int HealthMax
		{
			get => this._HealthMax;
			// This is capped by LegacyConfig.MaxHealth. Current health is not re-clamped here.
			set
			{
				AddNextUpdate(ECharacterSerialization.StatePublic);
				this._HealthMax = FloorZeroMax(value, LegacyConfig.MaxHealth);
			}
		}
		protected int _HealthCurrent;
		protected int _HealthMax;

		[CanModify]
		public int ManaCurrent
		{
			get => this._ManaCurrent;
			// Clamped to 0..ManaMax, the same way health is.
			set
			{
				AddNextUpdate(ECharacterSerialization.StatePublic);
				this._ManaCurrent = FloorZeroMax(value, this.ManaMax);
			}
		}
		public virtual int ManaMax
		{
			get => this._ManaMax;
			set
			{
				AddNextUpdate(ECharacterSerialization.StatePublic);
				this._ManaMax = FloorZeroMax(value, LegacyConfig.MaxMana);
			}
		}
		protected int _ManaCurrent;
		protected int _ManaMax;
		#endregion
		/// <summary>
		/// The setters keep health at zero or above, so exactly one of IsAlive and IsDead holds.
		/// </summary>
		public bool IsAlive
			=> this._HealthCurrent > 0;
		public bool IsDead
			=> this._HealthCurrent == 0;

		public MobileBuffCollection Buffs
		{ get; private set; }

		#region Guilds
		public int GuildID
		{ get; set; }
		public int GuildRank
		{ get; set; }
		public int GuildJoinRequest
		{ get; set; }
		/// <summary>
		/// Every assignment, including one from Deserialize, queues a Portrait update.
		/// </summary>
		public string GuildFullTitle
		{
			get => this._GuildFullTitle;
			set
			{
				this._GuildFullTitle = value;
				AddNextUpdate(ECharacterSerialization.Portrait);
			}
		}
		private string _GuildFullTitle;
		public virtual bool CanCreateAGuild
			=> false;
		#endregion
		#endregion
		#region Constants
		/// <summary>
		/// Marker written ahead of the version number when the ServerOnly section is serialized.
		/// </summary>
		private const ushort SerializationVersionHeader = 0xA5ED;
		protected const int SerializationCurrentVersion = 6;

		// Original save revisions
		// Server-Only version for moods only
		protected const int SerializationVersionMoods = 1;
		// Server-Only version for regular save file
		protected const int SerializationVersionProperties = 2;
		// Server-Only and client version: Add explicit version where appropriate for GameTime's global flags
		protected const int SerializationVersionGameTime = 3;
		// Server-Only and client version: Add list of integers for pk-minigame-speedruns for GameState (global state)
		protected const int SerializationVersionSpeedRuns = 4;
		// Isolate the SpeedRunTime separately from GameState, and store and send it everytime it's modified
		protected const int SerializationVersionSpeedRunTime = 5;
		// Add magic private PGG stuff, group invite reset on load, and move lastcharacttertrait to the end and make it optional
		// This probably should have been 6, without magic pub/priv PGG, but thats not how the mud2pgg conversion was written
		protected const int SerializationNoDelta = 6;

		/// <summary>
		/// There is one slot per EItemSlot value, and the slot numbers from the enum index straight
		/// into this array.
		/// </summary>
		protected GenericItem[] __Items
			= new GenericItem[(int)EItemSlot.Count];
		#endregion
		protected GenericPlayer(BELRIRA.Serial serial)
		{
			this.Serial = serial;
			this.Buffs = new MobileBuffCollection(this);
		}

		#region Container
		/// <summary>
		/// Counts items across every slot, equipped or not, that resolve to the given use index for
		/// this player's GameID.
		/// </summary>
		internal int ItemCountByUseIndex(int type)
		{
			var count = 0;
			foreach (var item in this.__Items)
				if (item?.UseIndex(this.GameID) == type)
					++count;
			return count;
		}

		public GenericItem GetItemPickedUp()
			=> this.GetItem((int)EItemSlot.PickedUp);
		public T GetItemPickedUp<T>()
			where T : GenericItem
			=> this.GetItemPickedUp() as T;
		public GenericItem GetItem(int slot)
		{
			if (slot < 0 || slot >= (int)BELRIRA.Legacy.Assets.Constants.EItemSlot.Count)
				return null;
			return this.__Items[slot];
		}
		public T GetItem<T>(int slot)
			where T : GenericItem
		{
			if (slot < 0 || slot >= (int)BELRIRA.Legacy.Assets.Constants.EItemSlot.Count)
				return null;
			return (T)this.__Items[slot];
		}

		/// <summary>
		/// Walks the equipment slot range and yields only items that accept their slot. The base
		/// GenericItem rejects every slot, so only subclasses that override IsEquipmentForThisSlot
		/// appear here.
		/// </summary>
		public IEnumerable<GenericItem> GetItemsEquipped()
		{
			for (var i = EItemSlot.EquipmentStart; i <= EItemSlot.EquipmentFinal; ++i)
			{
				var item = this.__Items[(int)i];
				if (item?.IsEquipmentForThisSlot(i) is true)
					yield return item;
			}
		}
		public IEnumerable<T> GetItemsEquipped<T>()
			where T : GenericItem
		{
			foreach (var item in this.GetItemsEquipped())
				if (item is T t)
					yield return t;
		}

		/// <summary>
		/// Yields every non-null item in the inventory slot range, with no slot check.
		/// </summary>
		public IEnumerable<GenericItem> GetItemsInInventory()
		{
			for (var i = EItemSlot.InventoryStart; i <= EItemSlot.InventoryFinal; ++i)
			{
				var item = this.__Items[(int)i];
				if (item is null is false)
					yield return item;
			}
		}

		public IEnumerable<T> GetItemsInInventory<T>()
			where T : GenericItem
		{
			foreach (var i in this.GetItemsInInventory())
				if (i is T returnMe)
					yield return returnMe;
		}
		/// <summary>
		/// Equipped items come first, then inventory. The includeThis parameter has no effect here.
		/// </summary>
		public IEnumerable<GenericItem> GetItemsAll(bool includeThis = false)
		{
			foreach (var item in this.GetItemsEquipped())
				yield return item;
			foreach (var item in this.GetItemsInInventory())
				yield return item;
		}

		public IEnumerable<T> GetItemsAll<T>(bool includeThis = false)
			where T : GenericItem
		{
			foreach (var item in this.GetItemsAll(false))
				if (item is T returnMe)
					yield return returnMe;
		}
		public int GetItemSlotIndex(Serial serial)
		{
			for (var i = 0; i < this.__Items.Length; ++i)
				if (this.__Items[i]?.Serial == serial)
					return i;
			return -1;
		}
		/// <summary>
		/// Returns true when any slot's item resolves to the given use index for this player's
		/// GameID.
		/// </summary>
		public bool HasItemByUseIndex(int useIndex)
			=> this.__Items?.Where(d => d?.UseIndex(this.GameID) == useIndex).Any() == true;

		#endregion
		#region Serialization Helpers
		protected int FloorZero(int value)
		{
            if (value < 0)
                value = 0;
            return value;
        }
        protected short FloorZero(short value)
		{
			if (value < 0)
				value = 0;
			return value;
		}
		/// <summary>
		/// Clamps value into 0..max, so (150, 100) gives 100 and (-5, 100) gives 0.
		/// </summary>
		protected int FloorZeroMax(int value, int max)
		{
			if (value < 0)
				value = 0;
			if (value > max)
				value = max;
			return value;
		}
		#endregion
		#region Serialization
		/// <summary>
		/// Each section is written only if its flag is set, in a fixed order that Deserialize
		/// mirrors.
		/// </summary>
		public virtual void Serialize(BELRIRA.Core.IO.IWriter writer, BELRIRA.Legacy.Assets.Constants.ECharacterSerialization sections)
		{
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.ServerOnly))
			{
				writer.Write(GenericPlayer.SerializationVersionHeader);
				writer.Write7BitInt(GenericPlayer.SerializationCurrentVersion);
			}
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.Portrait))
			{
				writer.WriteAsciiPrefix(this._Name);
				writer.WriteAsciiPrefix(this._Epithet);
				writer.WriteAsciiPrefix(this.GuildFullTitle);
			}
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.StatePublic))
			{
				writer.Write7BitInt(this._HealthCurrent);
				writer.Write7BitInt(this._HealthMax);
				writer.Write7BitInt(this._ManaCurrent);
				writer.Write7BitInt(this._ManaMax);
			}
			// Writes every slot as an int serial, with empty slots written as Serial.Zero, so the
			// count is always EItemSlot.Count.
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.Items))
				for (int i = 0; i < this.__Items.Length; ++i)
					writer.Write((int)(this.__Items[i]?.Serial ?? Serial.Zero));
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.Buffs))
				this.Buffs.Write(writer);
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.GameStatePublic))
			{
				writer.Write((byte)this.GameMode);
				writer.Write(this.IsAfk);
				writer.Write((byte)this.DungeonStatus);
				writer.Write(this.AppearanceHalo);
				writer.Write7BitInt(this.AchievementPointsCharacter);
			}
			// The guild rank is written only for a member (GuildID > 0). The reader uses the same
			// test to know whether the rank is present.
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.ServerOnly))
			{
				writer.Write7BitInt(this.GuildID);
				writer.Write7BitInt(this.GuildJoinRequest);
				if (this.GuildID > 0)
					writer.Write7BitInt(this.GuildRank);
			}
		}
		/// <summary>
		/// The version argument is always replaced: with the stored version, or with 0 when
		/// ServerOnly is absent or the header is missing.
		/// </summary>
		public virtual void Deserialize(BELRIRA.Core.IO.IReader reader, BELRIRA.Legacy.Assets.Constants.ECharacterSerialization sections, ref int version)
		{
			version = this.ReadSerializationVersionIfPresent(reader, sections);
			if (sections.HasFlag(ECharacterSerialization.Portrait))
			{
				// These go through the property setters, so a too-short name is ignored and the
				// guild title queues a Portrait update.
				this.Name = reader.ReadAsciiPrefix();
				this.Epithet = reader.ReadAsciiPrefix();
				this.GuildFullTitle = reader.ReadAsciiPrefix();
			}
			if (sections.HasFlag(ECharacterSerialization.StatePublic))
			{
				// Writing the fields directly skips the clamping, the update queueing and the
				// death check that the setters perform.
				this._HealthCurrent = reader.Read7BitInt();
				this._HealthMax = reader.Read7BitInt();
				this._ManaCurrent = reader.Read7BitInt();
				this._ManaMax = reader.Read7BitInt();
			}
			// Each stored serial is resolved through the client state, and empty or invalid
			// serials become null slots.
			if (sections.HasFlag(ECharacterSerialization.Items))
				for (var i = 0; i < this.__Items.Length; ++i)
					this.__Items[i] = GenericPlayer.FindItem((Serial)reader.ReadInt(), this.GameID);
			if (sections.HasFlag(ECharacterSerialization.Buffs))
				this.Buffs.Read(reader);
			if (sections.HasFlag(ECharacterSerialization.GameStatePublic))
			{
				this.GameMode = (EGameMode)reader.ReadByte();
				this.IsAfk = reader.ReadBool();
				this.DungeonStatus = (EDungeonStatus)reader.ReadByte();
				this.AppearanceHalo = reader.ReadByte();
				this.AchievementPointsCharacter = reader.Read7BitInt();
			}
			if (sections.HasFlag(ECharacterSerialization.ServerOnly))
			{
				this.GuildID = reader.Read7BitInt();
				this.GuildJoinRequest = reader.Read7BitInt();
				// Without a guild, no rank was written, so GuildRank keeps its previous value.
				if (this.GuildID > 0)
					this.GuildRank = reader.Read7BitInt();
			}
		}
		/// <summary>
		/// Only the ServerOnly section carries a header. If the header is absent, the reader is
		/// rewound so the bytes are read as section data.
		/// </summary>
		private int ReadSerializationVersionIfPresent(BELRIRA.Core.IO.IReader reader, BELRIRA.Legacy.Assets.Constants.ECharacterSerialization sections)
		{
			if (sections.HasFlag(BELRIRA.Legacy.Assets.Constants.ECharacterSerialization.ServerOnly))
			{
				var preamblePosition = reader.Position;
                if (reader.ReadUShort() != GenericPlayer.SerializationVersionHeader)
					// we're dealing with an old version of the file
					reader.Position = preamblePosition;
                else
                    return reader.Read7BitInt();
            }

            return 0;
		}
        #endregion
        public abstract string GetProfileString(bool includeGuild);
    }
}
