/*
 * Builds a read-only item description from one CSV row, which a tooltip and the use check read
 * through IYsItemTooltipInfo. The constructor reads every column once, and the properties only
 * return what it stored. The icon file column goes through MedievaIconFile and the icon column
 * through MedievaIconRef. Stats the table has no column for are constant getters that return zero
 * or one. Use checks go to YsItem.CommonCanUse, which gets this object as the item.
 */
using System;
using System.Text;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Icons;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Assets.Items
{
    /// <summary>
    /// Abstract, so only subclasses are created; all its values are fixed after construction
    /// because every setter is private.
    /// </summary>
    internal abstract class QuarizaItemInfo : IYsItemTooltipInfo
    {
        public QuarizaItemInfo(int index, CsvReaderEx csv)
        {
            Index                    = index;
            Name                     = csv.GetString    ("Name",           0).Trim();
            // If the Sound text does not parse as an ELegacySound name, SoundOnUse keeps the
            // enum's default value and no error is raised.
            ELegacySound sound;
            if(Enum.TryParse<ELegacySound>(csv.GetString("Sound",0), out sound))
            {
                SoundOnUse           = sound;
            }
            // Unknown short names throw here, so a row with a bad IconFile column stops the item
            // from loading.
            IconFile                 = MedievaIconFile.GetEnumFromShortPath(csv.GetString("IconFile",0));
            // Value is read once here, so for a random range the icon is picked at load time and
            // stays the same for this item object.
            IconIndex                = new MedievaIconRef(csv.GetString("Icon",0)).Value;
            ItemType                 = csv.GetByte      ("Type",          0);
            MaxCharges               = csv.GetByte      ("Charges",       0);
            ClassesAllowed           = csv.GetByte      ("Guilds",        0);
            ProtectionFlags          = csv.GetByte      ("Flags",         0);
            StrengthMod              = csv.GetSByteFromByte("StrMod",     0);
            // DexMod is read with GetSByteFromByte, like the other four stat modifiers.
            DexterityMod             = csv.GetSByteFromByte("DexMod",     0);
            DefenseMod               = csv.GetSByteFromByte("DefMod",     0);
            AgilityMod               = csv.GetSByteFromByte("AgiMod",     0);
            InitiativeMod            = csv.GetSByteFromByte("IniMod",     0);
            PhysicalArmor            = csv.GetByte      ("DmgRed",        0);
            UseSpellIndex            = csv.GetByte      ("Spell",         0);
            UseSpellLevel            = csv.GetByte      ("SpellLvl",      0);
            UseSkillIndex            = csv.GetByte      ("Skill",         0);
            UseSkillLevel            = csv.GetByte      ("SkillLvl",      0);
            // Only a value of exactly 1 makes the item tradable; 0, 2 or any other value gives
            // false.
            CanTrade                 = csv.GetByte      ("CanTrade",      0) == 1;
            InfoMsgIndex             = csv.GetByte      ("InfoMsg",       0);
            BuyAt                    = csv.GetUshort    ("BuyAt",         0);
            SellAt                   = csv.GetUshort    ("SellAt",        0);
            Palette                  = csv.GetUshort    ("Hue",           0);
            CanUseWhenDead           = csv.GetBool      ("CanUseWhenDead",0);
            AlternateUseText         = csv.GetString    ("AltUseText",    0);
        }

        public int                    Index                { get; private set; }
        public string                 Name                 { get; private set; }
        /// <summary>
        /// Quality is never assigned in the constructor, so it always holds the EItemQuality
        /// default.
        /// </summary>
        public EItemQuality           Quality              { get; private set; }
        public ELegacySound           SoundOnUse           { get; private set; }
        public int                    IconFile             { get; private set; }
        public int                    IconIndex            { get; private set; }
        public int                    ItemType             { get; private set; }
        /// <summary>
        /// Charges returns MaxCharges, so this description always reports a full charge count.
        /// </summary>
        public int                    Charges              { get { return MaxCharges; } }
        public int                    MaxCharges           { get; private set; }
        /// <summary>
        /// Stack size is fixed at one, for both the current and the maximum value.
        /// </summary>
        public int                    StackCurrent         { get { return 1; } }
        public int                    StackMax             { get { return 1; } }
        public int                    ClassesAllowed       { get; private set; }
        public int                    ProtectionFlags      { get; private set; }
        public int                    StrengthMod          { get; private set; }
        public int                    DexterityMod         { get; private set; }
        public int                    DefenseMod           { get; private set; }
        public int                    AgilityMod           { get; private set; }
        public int                    InitiativeMod        { get; private set; }
        public int                    PhysicalArmor        { get; private set; }
        public int                    MagicalArmor         { get { return 0; } }
        public int                    UseSpellIndex        { get; private set; }
        public int                    UseSpellLevel        { get; private set; }
        public int                    UseSkillIndex        { get; private set; }
        public int                    UseSkillLevel        { get; private set; }
        public bool                   CanTrade             { get; private set; }
        public int                    InfoMsgIndex         { get; private set; }
        public int                    BuyAt                { get; private set; }
        public int                    SellAt               { get; private set; }
        public int                    Palette              { get; private set; }
        public bool                   CanUseWhenDead       { get; private set; }
        public string                 AlternateUseText     { get; private set; }
  
        /// <summary>
        /// A price of zero marks the item as not buyable or not sellable; any positive price allows
        /// it.
        /// </summary>
        public bool                   CanBuy               { get { return BuyAt  > 0; } }
        public bool                   CanSell              { get { return SellAt > 0; } }
  
        /// <summary>
        /// All the rules of the use check live in YsItem.CommonCanUse, and this object is passed as
        /// the item to check.
        /// </summary>
        public 
        EItemUseResponse CanUse(GenericPlayer player, bool checkPlayerDead)
        {
            return YsItem.CommonCanUse(player, checkPlayerDead, this);
        }

        /// <summary>
        /// These modifiers have no CSV column, so they always return 0 to satisfy the tooltip
        /// interface.
        /// </summary>
        public int CharLevelRequirement         { get { return 0; } }
        public int HealthMaxMod                 { get { return 0; } }
        public int ManaMaxMod                   { get { return 0; } }
        public int HealingPowerMod              { get { return 0; } }
        public int ThreatMod                    { get { return 0; } }
        public int PhysicalDmgResistMod         { get { return 0; } }
        public int MagicalDmgResistMod          { get { return 0; } }
        public int MagicalDmgMod                { get { return 0; } }
        public int PhysicalDmgMod               { get { return 0; } }
        public int PhysicalDmgMinMod            { get { return 0; } }
        public int PhysicalDmgMaxMod            { get { return 0; } }
        public int PhysicalDmgVsBeastMod        { get { return 0; } }
        public int PhysicalDmgVsUndeadMod       { get { return 0; } }
        public int HealthRegenMod               { get { return 0; } }
        public int ManaRegenMod                 { get { return 0; } }
        public int ManaPerKillMod               { get { return 0; } }
        public int MagicFind                    { get { return 0; } }

    }

}
