using System.Text;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Items;
using BELRIRA.Legacy.Assets.Skills;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowToolTipItem : UiWindowToolTip
    {
        #region Member Variables
        private static StringBuilder _ToolTipTextBuilder = new StringBuilder();
        #endregion


        #region Factory Methods
        internal static UiWindowToolTipItem Show(IYsItemTooltipInfo item, int xRight, int xLeftAlternate, int y)
        {
            if (item == null)
            {
                return null;
            }

            return CoreBusServices.Get<UserInterface>(true).ChildAdd(xRight, y, new UiWindowToolTipItem(item, xLeftAlternate, y));
        }
        #endregion


        private UiWindowToolTipItem(IYsItemTooltipInfo item, int xLeftAlternate, int yBtmAlternate) :
            base(xLeftAlternate, yBtmAlternate, false)
        {
            UpdateTooltip(item);
        }

        public void UpdateTooltip(IYsItemTooltipInfo item)
        {
            var player = CoreBusServices.Get<ClientState>(true)?.GetPlayer();
            Caption    = GenerateToolTipText(player, item);
        }

        public string GenerateToolTipText(GenericPlayer player, IYsItemTooltipInfo item)
        {
            return GenerateToolTipText(player, item, item.Charges);
        }
        public string GenerateToolTipText(GenericPlayer player, IYsItemTooltipInfo item, int charges)
        {
            lock (_ToolTipTextBuilder)
            {
                if (_ToolTipTextBuilder == null)
                {
                    _ToolTipTextBuilder = new StringBuilder();
                }

                _ToolTipTextBuilder.Clear();

                _ToolTipTextBuilder.Append(Html.Span(this.GetQualityColor(item.Quality)));
                _ToolTipTextBuilder.Append(item.Name);
                _ToolTipTextBuilder.Append(Html.SpanClose);

                _ToolTipTextBuilder.Append(Html.SpanSmallFff);

                this._AddEquipmentTypeText(item, _ToolTipTextBuilder);

                _AddConditionalText(item.PhysicalDmgMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgMinMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_Min_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgMaxMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_Max_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgVsBeastMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_vs_Beasts_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgVsUndeadMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_vs_Undead_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.MagicalDmgMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Magical_DMG_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.HealingPowerMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Healing_Power_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalArmor, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_Armor), _ToolTipTextBuilder, false);
                _AddConditionalText(item.PhysicalDmgResistMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Physical_DMG_Resist_Mod), _ToolTipTextBuilder, false);
                _AddConditionalText(item.MagicalArmor, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Magical_Armor), _ToolTipTextBuilder, false);
                _AddConditionalText(item.MagicalDmgResistMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Magical_DMG_Resist_Mod), _ToolTipTextBuilder, false);
                _AddConditionalText(item.StrengthMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Strength_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.DefenseMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Defense_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.AgilityMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Agility_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.InitiativeMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Initiative_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.DexterityMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Dexterity_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.HealthMaxMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Health_Max_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.HealthRegenMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Health_Regen_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaMaxMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Mana_Max_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaRegenMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Mana_Regen_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaPerKillMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Mana_Per_Kill_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.ThreatMod, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Threat_Mod), _ToolTipTextBuilder);
                _AddConditionalText(item.MagicFind, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_MagicFind), _ToolTipTextBuilder);

                if (item.ProtectionFlags != 0)
                {
                    _AddProtectionFlagsText(item.ProtectionFlags, _ToolTipTextBuilder);
                }

                if (item.MaxCharges > 0 && item.Charges > 0)
                {
                    _ToolTipTextBuilder.Append(Html.Build(
                        Html.Break,
                        charges,
                        (charges == 1 ? AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Charge) : AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Charges))
                    ));
                }

                if (item.StackMax > 1)
                {
                    _ToolTipTextBuilder.Append(Html.Build(
                        Html.Break,
                        AutoLocalizeNumbers.Localize(
                            EStringIndex.TOOLTIP_Max_Per_Stack, item.StackMax
                        )
                    ));
                }

                var alternateUseText = item.AlternateUseText;
                if (!string.IsNullOrEmpty(alternateUseText))
                {
                    _AddGreyText(alternateUseText, _ToolTipTextBuilder);
                }
                else if (item.MaxCharges == 0 || item.Charges > 0)
                {
                    AddConditionalSkillText(false, item.UseSpellIndex, item.UseSpellLevel, _ToolTipTextBuilder);
                    AddConditionalSkillText(true, item.UseSkillIndex, item.UseSkillLevel, _ToolTipTextBuilder);
                }

                var result = item.CanUse(player as YsPlayer, false);
                if (result == EItemUseResponse.FailWrongClass)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_CLASS_RESTRICT), _ToolTipTextBuilder);
                }
                else if (result == EItemUseResponse.FailCharLvl)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_LVL_RESTRICT, item.CharLevelRequirement), _ToolTipTextBuilder);
                }

                if (!item.CanTrade)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_NotTradeable), _ToolTipTextBuilder);
                }

                return _ToolTipTextBuilder.ToString();
            }
        }

        private void _AddEquipmentTypeText(IYsItemTooltipInfo item, StringBuilder sb)
        {
            var qualityText = string.Empty;
            switch (item.Quality)
            {
                case EItemQuality.Magic:
                    qualityText = AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_QUALITY_Magic);
                    break;
                case EItemQuality.Unique:
                    qualityText = AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_QUALITY_Unique);
                    break;
            }

            switch (item.ItemType)
            {
                case EItemType.Weapon1H:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Item_Weapon)), sb);
                    break;
                case EItemType.Weapon2H:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Item_Weapon_2H)), sb);
                    break;
                case EItemType.BodyArmor:
                case EItemType.HeadArmor:
                case EItemType.ArmArmor:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Item_Armor)), sb);
                    break;
                case EItemType.Trinket:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Item_Trinket)), sb);
                    break;
                case EItemType.Consumable:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Item_Consumable)), sb);
                    break;
            }
        }

        private Color GetQualityColor(EItemQuality quality)
        {
            switch (quality)
            {
                case EItemQuality.Normal:
                    return BELRIRA.Assets.Colors.ItemQualityNormal;
                case EItemQuality.Magic:
                    return BELRIRA.Assets.Colors.ItemQualityMagic;
                case EItemQuality.Unique:
                    return BELRIRA.Assets.Colors.ItemQualityUnique;
            }

            return BELRIRA.Assets.Colors.ItemQualityNormal;
        }

        private void _AddProtectionFlagsText(int protectionFlags, StringBuilder sb)
        {
            protectionFlags >>= 5;

            sb.Append(Html.Build(Html.Break, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Flags_Allows)));

            var count = 0;
            _AddProtectionFlagText(protectionFlags & 1,  AutoLocalizeNumbers.Localize(EStringIndex.GameMode_Standard_Short), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 2,  AutoLocalizeNumbers.Localize(EStringIndex.GameMode_Elitist_Short), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 4,  AutoLocalizeNumbers.Localize(EStringIndex.GameMode_Hardcore_Short), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 8,  AutoLocalizeNumbers.Localize(EStringIndex.GameMode_Brutal_Short), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 16, AutoLocalizeNumbers.Localize(EStringIndex.GameMode_Survival_Short), ref count, sb);

            sb.Append(AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Flags_Mode));
        }

        private void _AddProtectionFlagText(int flag, string flagName, ref int count, StringBuilder sb)
        {
            if (flag != 0)
            {
                if (count > 0)
                {
                    sb.Append(",");
                }

                if (count == 2)
                {
                    sb.Append(Html.Break + "   ");
                }
                else if (count > 0)
                {
                    sb.Append(" ");
                }

                sb.Append(flagName);

                count++;
            }
        }

        protected virtual void AddConditionalSkillText(bool isSkill, int skillID, int skillLvl, StringBuilder sb)
        {
            var assets = CoreBusServices.Get<YserbiusAssetProvider>(true);
            ISkillData sd = isSkill ? assets.GetSkillData(skillID) : assets.GetSpellData(skillID);
            if (sd == null)
            {
                return;
            }

            if (skillLvl < 1 || skillLvl > 12)
            {
                return;
            }

            sb.Append(Html.Build(Html.Break, AutoLocalizeNumbers.Localize(EStringIndex.TOOLTIP_Required_Skill, skillLvl, sd.Name)));
        }


        /// <summary>Only displays value if != 0.</summary>
        private void _AddConditionalText(int value, string format, StringBuilder sb, bool addSign = true)
        {
            if (value != 0)
            {
                sb.Append(Html.Break);
                if (addSign)
                {
                    sb.Append((value > 0 ? "+" : ""));
                }

                sb.AppendFormat(format, value);
            }
        }

        private void _AddRedText(string value, StringBuilder sb)
        {
            sb.Append(Html.Build(Html.Break, Html.Span(BELRIRA.Assets.Colors.TooltipRed), value, Html.SpanClose));
        }

        private void _AddGreyText(string value, StringBuilder sb)
        {
            sb.Append(Html.Build(Html.Break, Html.Span(BELRIRA.Assets.Colors.TooltipGrey), value, Html.SpanClose));
        }
    }
}
