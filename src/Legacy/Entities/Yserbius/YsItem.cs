/*
 * Represents one game's item on top of GenericItem. It holds the stat modifiers, the class mask
 * and the use-effect indices that Deserialize fills from the ToPlayerStatic section, and it
 * answers the slot, equipment and usability questions that containers and players ask.
 * CanPlaceInThisSlot and IsEquipmentForThisSlot both compare ItemType against the player's
 * equipment slots. TryGetSkillUsable resolves the UseSpell and UseSkill fields into asset data
 * from the Yserbius or Twinion provider, and IsUsableInCombat and IsUsableOutOfCombat pass that
 * data's CanUse result on. CommonCanUse is static and takes the tooltip interface, so any
 * IYsItemTooltipInfo gets the same null, death, class and level checks.
 */
using System;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Items;
using BELRIRA.Legacy.Assets.Skills;

namespace BELRIRA.Legacy.Entities.Yserbius
{
	internal class YsItem : GenericItem, IYsItemTooltipInfo
   {
      public YsItem(Serial serial) : base(serial)
      {
      }

      #region Identity

      public override int GameID
      {
         get { return 7; }
      }

      public override string ToString()
      {
         return $"{Name} Serial={Serial:X2} Type={ItemType}";
      }

      #endregion

      #region Info Message and Tooltip

      /// <summary>
      /// Only Deserialize sets these stat fields. Each one stays 0 until a ToPlayerStatic section
      /// has been read.
      /// </summary>
      public virtual int ItemType { get; private set; }
      public virtual int ClassesAllowed { get; private set; }
      public virtual int ProtectionFlags { get; private set; }
      public virtual int StrengthMod { get; private set; }
      public virtual int DefenseMod { get; private set; }
      public virtual int AgilityMod { get; private set; }
      public virtual int InitiativeMod { get; private set; }
      public virtual int DexterityMod { get; private set; }
      public virtual int PhysicalArmor { get; private set; }
      public virtual int MagicalArmor { get; private set; }
      public virtual int InfoMsgIndex { get; private set; }
      public virtual int HealingPowerMod { get; private set; }
      public virtual int ThreatMod { get; private set; }
      public virtual int PhysicalDmgResistMod { get; private set; }
      public virtual int MagicalDmgResistMod { get; private set; }
      public virtual int MagicalDmgMod { get; private set; }
      public virtual int PhysicalDmgMod { get; private set; }
      public virtual int PhysicalDmgMinMod { get; private set; }
      public virtual int PhysicalDmgMaxMod { get; private set; }
      public virtual int PhysicalDmgVsBeastMod { get; private set; }
      public virtual int PhysicalDmgVsUndeadMod { get; private set; }

      public virtual int HealthRegenMod { get; private set; }
      public virtual int ManaRegenMod { get; private set; }
      public virtual int ManaPerKillMod { get; private set; }
      public virtual int MagicFind { get; private set; }

      /// <summary>
      /// A value of 0xFF in an index or level means there is no use effect. TryGetSkillUsable
      /// ignores an index of 0xFF, so an item that never received a ToPlayerStatic section has no
      /// usable spell or skill.
      /// </summary>
      public virtual int UseSpellIndex { get; private set; } = 0xFF;
      public virtual int UseSpellLevel { get; private set; } = 0xFF;
      public virtual int UseSkillIndex { get; private set; } = 0xFF;
      public virtual int UseSkillLevel { get; private set; } = 0xFF;

      #endregion

      #region Managed by Base
      
      /// <summary>
      /// The kind of container decides the rules. Players get per-slot type checks, item containers
      /// get only a range check against ItemSlotCount, and every other container is refused.
      /// </summary>
      public override bool CanPlaceInThisSlot(IHasItems container, EItemSlot slot)
      {
         // Any dynamic item (no slot) always fails. They can only be created at runtime.
         if (slot < 0)
            return false;

         // Any player has a whole bunch of slots. Read them carefully as they are unusual.
         if (container is GenericPlayer)
         {
            // First check the equipment slots. Players can only equip assigned slots.
            if (slot >= EItemSlot.EquipmentStart && slot <= EItemSlot.PickedUp)
            {
               // A slot inside EquipmentStart..PickedUp that matches no case breaks out of the
               // switch and ends at the final return false.
               switch (slot)
               {
                  // Only HELMS can go in the helmet slot.
                  case EItemSlot.EquipmentStart:
                     return ItemType == (int)EItemType.Helm;
                  // Only TORSO can go in the chest slot.
                  case EItemSlot.Chest:
                     return ItemType == (int)EItemType.Armor;
                  // Any WEAPON can go in the mainhand slot. SHIELDS can NOT go in that slot.
                  case EItemSlot.MainHand:
                     return ItemType == (int)EItemType.CloseMelee || ItemType == (int)EItemType.FarMelee || ItemType == (int)EItemType.Ranged;
                  // Only SHIELDS can go in the offhand slot. WEAPONS can NOT go in that slot.
                  case EItemSlot.OffHand:
                     return ItemType == (int)EItemType.Shield;
                  // ANY TRINKET can go into any of the following slots.
                  case EItemSlot.Trinket0:
                  case EItemSlot.Trinket1:
                  // These four cases return true without reading ItemType, so type is not checked
                  // for these slots.
                  case EItemSlot.InventoryStart:
                  case EItemSlot.PickedUp:
                     return true;
                  // if neither playerdoll item, inventory or trinket, then stop here.

                  default:
                     break;
               }
            }
            // If we're going into inventory there is no need to check anything else. Any inventory slot is available. Return TRUE.
            else if ((int)slot >= 10 && (int)slot <= 34)
               return true;
            // default fall through failure
         }
         // Any container item is smiply tested for valid SLOT range for the container.
         else if (container is GenericItem box && box.IsContainer && (int)slot < box.ItemSlotCount)
            return true;
         // if not Player, or Item
         // default fall through failure

         return false;
      }

      /// <summary>
      /// This depends on the order of EItemType. Every value from CloseMelee through Trinket counts
      /// as equipment, so a new type added inside that range also becomes equipment.
      /// </summary>
      public override bool IsEquipment
      {
         get { return ItemType >= (int) EItemType.CloseMelee && ItemType <= (int) EItemType.Trinket; }
      }

      /// <summary>
      /// Only the five paperdoll slots can match here. For the trinket slots the item must be of
      /// type Trinket, and inventory or PickedUp slots always return false.
      /// </summary>
      public override bool IsEquipmentForThisSlot(EItemSlot slot)
      {
         switch (slot)
         {
            case EItemSlot.EquipmentStart:
               return ItemType == (int) EItemType.Helm;

            case EItemSlot.Chest:
               return ItemType == (int) EItemType.Armor;

            case EItemSlot.MainHand:
               return ItemType == (int) EItemType.CloseMelee || ItemType == (int) EItemType.FarMelee || ItemType == (int) EItemType.Ranged;

            case EItemSlot.OffHand:
               return ItemType == (int) EItemType.Shield;

            case EItemSlot.Trinket0:
            case EItemSlot.Trinket1:
               return ItemType == (int) EItemType.Trinket;
         }

         return false;
      }

      public override EItemUseResponse CanUse(GenericPlayer player, bool checkPlayerDead)
      {
         return CommonCanUse(player, checkPlayerDead, this);
      }

      /// <summary>
      /// The checks run in the order null player, death, class and level, and the first one that
      /// fails sets the result. Success is returned only after all four pass.
      /// </summary>
      internal static EItemUseResponse CommonCanUse(GenericPlayer player, bool checkPlayerDead, IYsItemTooltipInfo item)
      {
         if (player == null)
            return EItemUseResponse.FailUnknownError;

         // With checkPlayerDead false the death test is skipped entirely. When it is true, an item
         // with CanUseWhenDead still passes.
         if (checkPlayerDead && player.IsDead && !item.CanUseWhenDead)
            return EItemUseResponse.FailPlayerDead;

         // The player's class selects one EFlags bit. If that bit is set in ClassesAllowed the
         // result is FailWrongClass, and otherwise checking moves on. A class with no case here
         // gives FailUnknownError.
         switch ((player as YsPlayer).Class)
         {
            case ECharacterClass.Barbarian:
               if ((item.ClassesAllowed & (int) EFlags.Barbarian) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            case ECharacterClass.Knight:
               if ((item.ClassesAllowed & (int) EFlags.Knight) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            case ECharacterClass.Ranger:
               if ((item.ClassesAllowed & (int) EFlags.Ranger) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            case ECharacterClass.Thief:
               if ((item.ClassesAllowed & (int) EFlags.Thief) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            case ECharacterClass.Cleric:
               if ((item.ClassesAllowed & (int) EFlags.Cleric) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            case ECharacterClass.Wizard:
               if ((item.ClassesAllowed & (int) EFlags.Wizard) != 0)
                  return EItemUseResponse.FailWrongClass;

               break;

            default:
               return EItemUseResponse.FailUnknownError;
         }

         // The comparison is strict less-than. A level-10 player meets a requirement of 10 and
         // fails one of 11.
         if ((player as YsPlayer).Level < item.CharLevelRequirement)
            return EItemUseResponse.FailCharLvl;

         return EItemUseResponse.Success;
      }

      /// <summary>
      /// The item counts as usable in combat only when TryGetSkillUsable succeeds and the resolved
      /// data's CanUse(true, level) agrees. The spell or skill flag is not used.
      /// </summary>
      public override bool IsUsableInCombat(int gameID)
      {
         bool isSpell;
         ISkillData skillData;
         int levelZeroIndexed;

         if (TryGetSkillUsable(gameID, out isSpell, out skillData, out levelZeroIndexed))
         {
            if (skillData.CanUse(true, levelZeroIndexed))
               return true;
         }
         return false;
      }

      /// <summary>
      /// This is the same as IsUsableInCombat but asks CanUse for the out-of-combat case.
      /// </summary>
      public override bool IsUsableOutOfCombat(int gameID)
      {
         bool isSpell;
         ISkillData skillData;
         int levelZeroIndexed;

         if (TryGetSkillUsable(gameID, out isSpell, out skillData, out levelZeroIndexed))
         {
            if (skillData.CanUse(false, levelZeroIndexed))
               return true;
         }
         return false;
      }

      /// <summary>
      /// The outputs are reset first, so every false return leaves isSpell false, skillData null
      /// and the level at 0xFF.
      /// </summary>
      public override bool TryGetSkillUsable(int gameID, out bool isSpell, out ISkillData skillData, out int skillLevelZeroIndexed)
      {
         isSpell = false;
         skillData = null;
         skillLevelZeroIndexed = 0xFF;

         // An item with a charge limit and no charges left cannot be used. Items with MaxCharges 0
         // skip this test.
         if (MaxCharges > 0 && Charges == 0)
            return false;

         QuarizaAssetProvider assets;
         // gameID chooses which asset provider resolves the indices. Any id other than Yserbius or
         // Twinion returns false.
         switch (gameID)
         {
            case GameIDs.Yserbius:
               assets = CoreBusServices.Get<YserbiusAssetProvider>(true);
               break;
            case GameIDs.Twinion:
               assets = CoreBusServices.Get<TwinionAssetProvider>(true);
               break;
            // Unknown game
            default:
               return false;
         }

         // A spell takes priority over a skill when both are set. Levels are stored one-indexed
         // and only 1..12 is accepted, so UseSpellLevel 5 gives skillLevelZeroIndexed 4, while 0
         // or 13 falls through to the skill branch.
         if (UseSpellIndex != 0xFF && UseSpellLevel >= 1 && UseSpellLevel <= 12)
         {
            skillData = assets.GetSpellData(UseSpellIndex);
            skillLevelZeroIndexed = UseSpellLevel - 1;
            isSpell = true;
            return true;
         }
         else if (UseSkillIndex != 0xFF && UseSkillLevel >= 1 && UseSkillLevel <= 12)
         {
            skillData = assets.GetSkillData(UseSkillIndex);
            skillLevelZeroIndexed = UseSkillLevel - 1;
            isSpell = false;
            return true;
         }

         return false;
      }

      /// <summary>
      /// The base fields are read first. Then, only when ToPlayerStatic is flagged, 29 item fields
      /// are read as 7-bit ints in a fixed order that has to match the writer, because inserting or
      /// reordering a field shifts every later value.
      /// </summary>
      public override void Deserialize(IReader reader, EItemSerialization serializationType, int version)
      {
         base.Deserialize(reader, serializationType, version);

         // hard style item description and miscellaneous properties, these actually stream back to the player

         if (serializationType.HasFlag(EItemSerialization.ToPlayerStatic))
         {
            this.ItemType = reader.Read7BitInt();
            this.ClassesAllowed = reader.Read7BitInt();

            this.ProtectionFlags = reader.Read7BitInt();
            this.StrengthMod = reader.Read7BitInt();
            this.DefenseMod = reader.Read7BitInt();
            this.AgilityMod = reader.Read7BitInt();
            this.InitiativeMod = reader.Read7BitInt();
            this.DexterityMod = reader.Read7BitInt();
            this.PhysicalArmor = reader.Read7BitInt();
            // The four use fields sit between PhysicalArmor and InfoMsgIndex in the stream, not
            // with the other modifiers at the end.
            this.UseSpellIndex = reader.Read7BitInt();
            this.UseSpellLevel = reader.Read7BitInt();
            this.UseSkillIndex = reader.Read7BitInt();
            this.UseSkillLevel = reader.Read7BitInt();
            this.InfoMsgIndex = reader.Read7BitInt();

            this.MagicalArmor = reader.Read7BitInt();
            this.PhysicalDmgMod = reader.Read7BitInt();
            this.PhysicalDmgMinMod = reader.Read7BitInt();
            this.PhysicalDmgMaxMod = reader.Read7BitInt();
            this.PhysicalDmgVsBeastMod = reader.Read7BitInt();
            this.PhysicalDmgVsUndeadMod = reader.Read7BitInt();
            this.MagicalDmgMod = reader.Read7BitInt();
            this.HealingPowerMod = reader.Read7BitInt();
            this.ThreatMod = reader.Read7BitInt();
            this.PhysicalDmgResistMod = reader.Read7BitInt();
            this.MagicalDmgResistMod = reader.Read7BitInt();
            this.HealthRegenMod = reader.Read7BitInt();
            this.ManaRegenMod = reader.Read7BitInt();
            this.ManaPerKillMod = reader.Read7BitInt();
            this.MagicFind = reader.Read7BitInt();
         }
      }

      #endregion
   }
}
