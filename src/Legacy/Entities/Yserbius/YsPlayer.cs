/*
 * Holds one game's character state on top of GenericPlayer: level, class, race, alignment,
 * appearance, attributes and their caps, gold, experience, the point pools, and per-index skill
 * and spell levels. Setters for client-visible state call AddNextUpdate(StatePrivate) so that the
 * next update carries that section. Derived values such as the attribute totals, HealthMax and
 * ManaMax are computed on each read by adding equipped YsItem modifiers and buff modifiers to the
 * stored fields. Serialize and Deserialize handle the Portrait, StatePrivate and Skills sections
 * in the same field order, after the base class's data.
 */
using System;
using System.Linq;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Skills;
using BELRIRA.Core.IO;
using BELRIRA.Core.Meta;

namespace BELRIRA.Legacy.Entities.Yserbius
{
	internal class YsPlayer : GenericPlayer
   {
      public YsPlayer(Serial serial) : base(serial)
      {
      }

      #region Identity

      public override int GameID
      {
         get { return GameIDs.Yserbius; }
      }

      #endregion

      #region Basic

      #region Base

      /// <summary>
      /// Level has no range check and queues no update. Experience and guild creation read it, and
      /// it is written in the Portrait section.
      /// </summary>
      public byte Level
      {
         get { return _Level; }
         set { _Level = value; }
      }

      /// <summary>
      /// This setter and the Race and Alignment setters store only defined enum values. An
      /// undefined value is dropped and the old byte is kept.
      /// </summary>
      [CanModify]
      public ECharacterClass Class
      {
         get { return (ECharacterClass) _Class; }
         set
         {
            if (Enum.IsDefined(typeof (ECharacterClass), value))
               _Class = (byte) value;
         }
      }

      [CanModify]
      public ECharacterRace Race
      {
         get { return (ECharacterRace) _Race; }
         set
         {
            if (Enum.IsDefined(typeof (ECharacterRace), value))
               _Race = (byte) value;
         }
      }

      [CanModify]
      public ECharacterAlignment Alignment
      {
         get { return (ECharacterAlignment) _Alignment; }
         set
         {
            if (Enum.IsDefined(typeof (ECharacterAlignment), value))
               _Alignment = (byte) value;
         }
      }

      /// <summary>
      /// The chat color is the numeric class value, so all players of the same class share a color.
      /// </summary>
      public override byte ChatColor
      {
         get { return (byte) Class; }
      }

      /// <summary>
      /// Holds seven appearance entries, written and read as 7-bit ints in the Portrait section.
      /// Appearance returns this array itself, so a caller that writes into it changes the player's
      /// appearance directly.
      /// </summary>
      protected ushort[] __Appearance = new ushort[7];

      public override ushort[] Appearance
      {
         get { return __Appearance; }
      }

      #endregion

      #region Helpers/Calculators

      /// <summary>
      /// Returns true when the main hand holds a FarMelee or Ranged item, or when a buff allows it.
      /// An empty main hand is treated as item type 0.
      /// </summary>
      public bool CanAttackBackRow()
      {
         int itemType = (this.GetItem<YsItem>((int)EItemSlot.MainHand))?.ItemType ?? 0;

         if (itemType == (int) EItemType.FarMelee || itemType == (int) EItemType.Ranged)
            return true;

         if (Buffs.CanAttackBackRow())
            return true;

         return false;
      }

      /// <summary>
      /// The setter writes only the base value, while the getter adds every equipped YsItem's
      /// HealthMaxMod on top. With a base of 50 and items giving +5 and +3, the getter returns 58.
      /// </summary>
      public override int HealthMax
      {
         get { return base.HealthMax + this.GetItemsEquipped<YsItem>().Sum(d => d.HealthMaxMod); }
         set { base.HealthMax = value; }
      }

      /// <summary>
      /// This works the same way as HealthMax but uses ManaMaxMod.
      /// </summary>
      public override int ManaMax
      {
         get { return base.ManaMax + this.GetItemsEquipped<YsItem>().Sum(d => d.ManaMaxMod); }
         set { base.ManaMax = value; }
      }

      #endregion

      #region Attributes

      /// <summary>
      /// Each attribute setter queues a StatePrivate update and then stores the value passed
      /// through FloorZeroMax with a cap of 100. Dexterity uses LegacyConfig.MaxDexterity as its
      /// cap instead.
      /// </summary>
      [CanModify]
      public Int16 Strength
      {
         get { return _AttributeStrength; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _AttributeStrength = (Int16) FloorZeroMax(value, 100);
         }
      }

      [CanModify]
      public Int16 Defense
      {
         get { return _AttributeDefense; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _AttributeDefense = (Int16) FloorZeroMax(value, 100);
         }
      }

      [CanModify]
      public Int16 Agility
      {
         get { return _AttributeAgility; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _AttributeAgility = (Int16) FloorZeroMax(value, 100);
         }
      }

      [CanModify]
      public Int16 Initiative
      {
         get { return _AttributeInitiative; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _AttributeInitiative = (Int16) FloorZeroMax(value, 100);
         }
      }

      /// <summary>
      /// The cap setters pass the value through FloorZero and, unlike the attribute setters, do not
      /// queue a StatePrivate update. A change to a cap is therefore sent only with the next update
      /// that includes that section.
      /// </summary>
      public Int16 StrengthMax
      {
         get { return _AttributeStrengthMax; }
         set { _AttributeStrengthMax = FloorZero(value); }
      }

      public Int16 DefenseMax
      {
         get { return _AttributeDefenseMax; }
         set { _AttributeDefenseMax = FloorZero(value); }
      }

      public Int16 AgilityMax
      {
         get { return _AttributeAgilityMax; }
         set { _AttributeAgilityMax = FloorZero(value); }
      }

      public Int16 InitiativeMax
      {
         get { return _AttributeInitiativeMax; }
         set { _AttributeInitiativeMax = FloorZero(value); }
      }

      [CanModify]
      public Int16 Dexterity
      {
         get { return _AttributeDexterity; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _AttributeDexterity = (Int16) FloorZeroMax(value, LegacyConfig.MaxDexterity);
         }
      }

      /// <summary>
      /// Gold is floored through FloorZero and queues an update on every set, even when the value
      /// is unchanged.
      /// </summary>
      [CanModify]
      public Int32 Gold
      {
         get { return _Gold; }
         set
         {
            AddNextUpdate(ECharacterSerialization.StatePrivate);
            _Gold = FloorZero(value);
         }
      }

      [CanModify]
      public Int32 Experience
      {
         get { return _Experience; }
         set
         {
            // At or above LegacyConfig.MaxLevel, experience is forced to 0 no matter what value is
            // assigned.
            if (Level >= LegacyConfig.MaxLevel)
               value = 0;

            // An update is queued only when the stored value actually changes, so repeated
            // identical sets send nothing.
            if (_Experience != value)
            {
               AddNextUpdate(ECharacterSerialization.StatePrivate);
               _Experience = value;
            }
         }
      }

      #endregion

      #region AttributesByDerivation

      /// <summary>
      /// Each bonus sums the matching modifier over the equipped YsItem objects and adds the buff
      /// modifier. It is recomputed on every read and is never stored.
      /// </summary>
      internal Int32 StrengthBonus
      {
         get
         {
            return 0
               + this.GetItemsEquipped<YsItem>().Sum(d => d.StrengthMod)
               + this.Buffs.StrengthMod();
         }
      }

      internal Int32 DefenseBonus
      {
         get
         {
            return 0
               + this.GetItemsEquipped<YsItem>().Sum(d => d.DefenseMod)
               + this.Buffs.DefenseMod();
         }
      }

      internal Int32 AgilityBonus
      {
         get
         {
            return 0
               + this.GetItemsEquipped<YsItem>().Sum(d => d.AgilityMod)
               + this.Buffs.AgilityMod();
         }
      }

      internal Int32 DexterityBonus
      {
         get
         {
            return 0
               + this.GetItemsEquipped<YsItem>().Sum(d => d.DexterityMod)
               + this.Buffs.DexterityMod();
         }
      }

      internal Int32 InitiativeBonus
      {
         get
         {
            return 0
               + this.GetItemsEquipped<YsItem>().Sum(d => d.InitiativeMod)
               + this.Buffs.InitiativeMod();
         }
      }

      /// <summary>
      /// These read-only views expose counters that only Deserialize writes.
      /// </summary>
      internal Int32 AttributePoints
      {
         get { return _AttributePointsRemaining; }
      }

      internal Int32 SpellPoints
      {
         get { return _SpellPointsRemaining; }
      }

      internal Int32 SkillPoints
      {
         get { return _SkillPointsRemaining; }
      }

      internal Int32 ExpAtNextLevel
      {
         get { return _ExpAtNextLevel; }
      }

      /// <summary>
      /// Each total adds the bonus to the stored attribute, and the bonus does not pass through the
      /// setter's clamp. For example, Strength 40 with item mods of +6 and a +2 buff gives 48.
      /// </summary>
      public int StrengthTotal => Strength + StrengthBonus;
      public int DefenseTotal => Defense + DefenseBonus;
      public int AgilityTotal => Agility + AgilityBonus;
      public int InitiativeTotal => Initiative + InitiativeBonus;
      public int DexterityTotal => Dexterity + DexterityBonus;

      #endregion

      #endregion

      #region Skills

      /// <summary>
      /// Each array holds levels per index, one-indexed: 0 means not learned and 1 is the first
      /// level. Deserialize replaces both arrays with fresh 24-byte reads.
      /// </summary>
      protected byte[] _Skills = new byte[24];
      protected byte[] _Spells = new byte[24];

      /// <summary>
      /// An out-of-range index returns 0, the same as an unlearned entry, so callers need no bounds
      /// check.
      /// </summary>
      public byte GetSkillLevelOneIndexed(int index)
      {
         if (index < 0 || index >= _Skills.Length)
            return 0;
         return _Skills[index];
      }

      public byte GetSpellLevelOneIndexed(int index)
      {
         if (index < 0 || index >= _Spells.Length)
            return 0;
         return _Spells[index];
      }

      /// <summary>
      /// An unlearned entry (stored as 0) becomes -1 and returns false before any asset lookup,
      /// while a stored 3 looks up level 2. targetType and description are filled before the CanUse
      /// test, so they are still set when the method returns false.
      /// </summary>
      public override bool ClientOnly_CanUseSkill(int skillID, bool isSpell, bool isCombat, out ETypeOfTarget targetType, out string description)
      {
         targetType = ETypeOfTarget.Self;
         description = null;

         Int32 level = (isSpell ? GetSpellLevelOneIndexed(skillID) : GetSkillLevelOneIndexed(skillID)) - 1;

         if (level < 0) return false;

         QuarizaAssetProvider assets = CoreBusServices.Get<QuarizaAssetProvider>(true);

         ISkillData skill = isSpell ? assets.GetSpellData(skillID) : assets.GetSkillData(skillID);

         targetType = skill.TargetType(level);
         // isSpell chooses the localized table, and skillID indexes it.
         description = skill.Name + " - " + Localized.Get(isSpell ? 9008 : 9009, true)[skillID];

         if (!skill.CanUse(isCombat, level)) return false;

         return true;
      }

      #endregion

      /// <summary>
      /// A player can create a guild only at or above the configured minimum level.
      /// </summary>
      public override Boolean CanCreateAGuild
      {
         get
         {
            return Level >= LegacyConfig.FeatureLimitMinLevelToCreateGuild;
         }
      }

      /// <summary>
      /// The lines are name, epithet, an optional guild title, level, race with class, and
      /// alignment. The guild line appears only when includeGuild is set and the title is
      /// non-empty.
      /// </summary>
      public override string GetProfileString(bool includeGuild)
      {
         return string.Format("{0}\n{1}\n{2}Level {3}\n{4} {5}\n{6}", Name, Epithet,
            includeGuild && !string.IsNullOrEmpty(GuildFullTitle) ? GuildFullTitle + "\n" : string.Empty, Level, Race, Class, Alignment);
      }

      public override string GuildCharacterDescription
      {
         get
         {
            return string.Format("Lvl {0} {1} {2}", Level, Race, Class);
         }
      }

      public override string ClientOnly_GetIdentityString()
      {
         return string.Format("{0}<br/>Level {1}<br/>{2} {3}<br/>{4}", base.ClientOnly_GetIdentityString(), this.Level, this.Race, this.Class, this.Alignment);
      }

      // Returns TRUE if there are changes, FALSE if the new appearance matches.
      internal bool IsAppearanceChanged(UInt16[] appearance)
      {
         // appearance must have at least seven entries. The loop stops at the first entry that
         // differs.
         for (int i = 0; i < __Appearance.Length; i++)
         {
            if (__Appearance[i] != appearance[i])
               return true;
         }

         return false;
      }

      /// <summary>
      /// Base data is written first, then each requested section in a fixed order that Deserialize
      /// reads back the same way, so the two methods must change together.
      /// </summary>
      public override void Serialize(IWriter writer, ECharacterSerialization sections)
      {
         base.Serialize(writer, sections);

         // IF YOU ADD ANY SERIALIZATION PROPERTIES, BE SURE YOU TAKE INTO ACCOUNT "COMMONCHARACTERDATA" FOR OTHER PLAYER TOOLTIPS.

         // "WORLD_PUBLIC" SECTION

         if (sections.HasFlag(ECharacterSerialization.Portrait))
         {
            // Four single bytes come first, followed by seven 7-bit appearance values.
            writer.Write(this._Level);
            writer.Write(this._Class);
            writer.Write(this._Race);
            writer.Write(this._Alignment);
            for (int i = 0; i < __Appearance.Length; i++)
               writer.Write7BitInt(__Appearance[i]);
         }

         // "PLAYER_DATA" SECTION

         if (sections.HasFlag(ECharacterSerialization.StatePrivate))
         {
            // Writes fifteen 7-bit ints: the five current attributes, the four caps, gold,
            // experience, experience for the next level, and then the three point pools.
            writer.Write7BitInt(this._AttributeStrength);
            writer.Write7BitInt(this._AttributeDefense);
            writer.Write7BitInt(this._AttributeAgility);
            writer.Write7BitInt(this._AttributeInitiative);
            writer.Write7BitInt(this._AttributeDexterity);

            writer.Write7BitInt(this._AttributeStrengthMax);
            writer.Write7BitInt(this._AttributeDefenseMax);
            writer.Write7BitInt(this._AttributeAgilityMax);
            writer.Write7BitInt(this._AttributeInitiativeMax);

            writer.Write7BitInt(this._Gold);
            writer.Write7BitInt(this._Experience);
            writer.Write7BitInt(this._ExpAtNextLevel);

            writer.Write7BitInt(this._AttributePointsRemaining);
            writer.Write7BitInt(this._SpellPointsRemaining);
            writer.Write7BitInt(this._SkillPointsRemaining);
         }

         if (sections.HasFlag(ECharacterSerialization.Skills))
         {
            // Both arrays are written raw. Deserialize reads back exactly 24 bytes for each, so
            // their length has to stay 24.
            writer.Write(_Skills);
            writer.Write(_Spells);
         }

         ServerOnly_Serialize(writer, sections);
      }

      public override void Deserialize(IReader reader, ECharacterSerialization sections, ref int version)
      {
         base.Deserialize(reader, sections, ref version);

         // IF YOU ADD ANY SERIALIZATION PROPERTIES, BE SURE YOU TAKE INTO ACCOUNT "COMMONCHARACTERDATA" FOR OTHER PLAYER TOOLTIPS.

         // "WORLD_PUBLIC" SECTION

         if (sections.HasFlag(ECharacterSerialization.Portrait))
         {
            // The raw bytes are stored without the enum checks that the Class, Race and Alignment
            // setters apply.
            _Level = reader.ReadByte();
            _Class = reader.ReadByte();
            _Race = reader.ReadByte();
            _Alignment = reader.ReadByte();
            for (int i = 0; i < __Appearance.Length; i++)
               __Appearance[i] = (UInt16) reader.Read7BitInt();
         }

         // "PLAYER_DATA" SECTION

         if (sections.HasFlag(ECharacterSerialization.StatePrivate))
         {
            // Values are cast straight into the fields, bypassing the setters, so no clamp is
            // applied and no update is queued on read.
            _AttributeStrength = (Int16) reader.Read7BitInt();
            _AttributeDefense = (Int16) reader.Read7BitInt();
            _AttributeAgility = (Int16) reader.Read7BitInt();
            _AttributeInitiative = (Int16) reader.Read7BitInt();
            _AttributeDexterity = (Int16) reader.Read7BitInt();

            _AttributeStrengthMax = (Int16) reader.Read7BitInt();
            _AttributeDefenseMax = (Int16) reader.Read7BitInt();
            _AttributeAgilityMax = (Int16) reader.Read7BitInt();
            _AttributeInitiativeMax = (Int16) reader.Read7BitInt();

            _Gold = reader.Read7BitInt();
            _Experience = reader.Read7BitInt();
            _ExpAtNextLevel = reader.Read7BitInt();

            // The point pools are UInt16, so any read value above 65535 wraps when cast.
            _AttributePointsRemaining = (UInt16) reader.Read7BitInt();
            _SpellPointsRemaining = (UInt16) reader.Read7BitInt();
            _SkillPointsRemaining = (UInt16) reader.Read7BitInt();
         }

         if (sections.HasFlag(ECharacterSerialization.Skills))
         {
            _Skills = reader.ReadBytes(24);
            _Spells = reader.ReadBytes(24);
         }

         ServerOnly_Deserialize(reader, sections, version);
      }

      /// <summary>
      /// These backing fields are shared by the properties and the serializers. Serialization reads
      /// them directly, so the property clamps only affect values set through the setters.
      /// </summary>
      protected byte _Level;
      protected byte _Class;
      protected byte _Race;
      protected byte _Alignment;
      protected Int32 _Gold;
      protected Int32 _Experience;
      protected Int32 _ExpAtNextLevel;

      protected Int16 _AttributeStrength;
      protected Int16 _AttributeDefense;
      protected Int16 _AttributeAgility;
      protected Int16 _AttributeInitiative;
      protected Int16 _AttributeDexterity;

      protected Int16 _AttributeStrengthMax;
      protected Int16 _AttributeDefenseMax;
      protected Int16 _AttributeAgilityMax;
      protected Int16 _AttributeInitiativeMax;

      protected UInt16 _AttributePointsRemaining;
      protected UInt16 _SpellPointsRemaining;
      protected UInt16 _SkillPointsRemaining;

      private void ServerOnly_Serialize(IWriter writer, ECharacterSerialization sections)
      {
      }

      private void ServerOnly_Deserialize(IReader reader, ECharacterSerialization sections, int version)
      {
      }
   }
}
