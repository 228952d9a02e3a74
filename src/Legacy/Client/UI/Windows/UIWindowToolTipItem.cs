/*
 * Builds the rich-text caption for an item tooltip and keeps it in this window's Caption. The text
 * starts with the item name in its quality colour, then a type line and one line per non-zero stat
 * modifier. Protection modes, charges, stack size and use text or the spell/skill used follow,
 * then red warnings for class, level and trade limits. One static StringBuilder is shared by every
 * instance and is reused under a lock, so each call clears it and copies the result out before
 * releasing it. The order of the Append calls is the order of lines in the tooltip.
 */
using System.Text;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Assets.Items;
using BELRIRA.Legacy.Assets.Skills;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowToolTipItem : UiWindowToolTip
    {
        #region Member Variables
        /// <summary>
        /// Static, so all tooltip windows share one buffer; GenerateToolTipText takes a lock on it
        /// for the whole build.
        /// </summary>
        private static StringBuilder _ToolTipTextBuilder = new StringBuilder();
        #endregion


        #region Factory Methods
        /// <summary>
        /// Returns null without creating a window when there is no item. xRight is the position
        /// given to ChildAdd, while xLeftAlternate and y go to the base constructor.
        /// </summary>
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
            // Player may be null here; it is still passed on, and CanUse later receives null for a
            // missing player or for one that is not a YsPlayer.
            var player = CoreBusServices.Get<ClientState>(true)?.GetPlayer();
            Caption    = GenerateToolTipText(player, item);
        }

        public string GenerateToolTipText(GenericPlayer player, IYsItemTooltipInfo item)
        {
            // Uses the item's own current charge count for the charges line.
            return GenerateToolTipText(player, item, item.Charges);
        }
        /// <summary>
        /// The charges argument only changes the number printed; whether the charges line appears
        /// at all is still decided by item.MaxCharges and item.Charges.
        /// </summary>
        public string GenerateToolTipText(GenericPlayer player, IYsItemTooltipInfo item, int charges)
        {
            lock (_ToolTipTextBuilder)
            {
                if (_ToolTipTextBuilder == null)
                {
                    _ToolTipTextBuilder = new StringBuilder();
                }

                // Removes the text left over from the previous tooltip built with the shared
                // buffer.
                _ToolTipTextBuilder.Clear();

                _ToolTipTextBuilder.Append(Html.Span(this.GetQualityColor(item.Quality)));
                _ToolTipTextBuilder.Append(item.Name);
                _ToolTipTextBuilder.Append(Html.SpanClose);

                // Everything after the name is written inside this small-text span.
                _ToolTipTextBuilder.Append(Html.SpanSmallFff);

                this._AddEquipmentTypeText(item, _ToolTipTextBuilder);

                // Each stat adds a line only when non-zero; bonus stats get a "+" on positive
                // values.
                _AddConditionalText(item.PhysicalDmgMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysicalDmg), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgMinMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysDmgMin), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgMaxMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysDmgMax), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgVsBeastMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysDmgBeasts), _ToolTipTextBuilder);
                _AddConditionalText(item.PhysicalDmgVsUndeadMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysDmgUndead), _ToolTipTextBuilder);
                _AddConditionalText(item.MagicalDmgMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipSpellPower), _ToolTipTextBuilder);
                _AddConditionalText(item.HealingPowerMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipHealingPower), _ToolTipTextBuilder);
                // Armor and resist values are printed without a leading "+".
                _AddConditionalText(item.PhysicalArmor, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysicalArmor), _ToolTipTextBuilder, false);
                _AddConditionalText(item.PhysicalDmgResistMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipPhysicalResist), _ToolTipTextBuilder, false);
                _AddConditionalText(item.MagicalArmor, AutoLocalizeNumbers.Localize(LocIdx.ToolTipMagicalArmor), _ToolTipTextBuilder, false);
                _AddConditionalText(item.MagicalDmgResistMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipMagicalResist), _ToolTipTextBuilder, false);
                _AddConditionalText(item.StrengthMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipStrength), _ToolTipTextBuilder);
                _AddConditionalText(item.DefenseMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipDefense), _ToolTipTextBuilder);
                _AddConditionalText(item.AgilityMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipAgility), _ToolTipTextBuilder);
                _AddConditionalText(item.InitiativeMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipInitiative), _ToolTipTextBuilder);
                _AddConditionalText(item.DexterityMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipDexterity), _ToolTipTextBuilder);
                _AddConditionalText(item.HealthMaxMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipHealthMax), _ToolTipTextBuilder);
                _AddConditionalText(item.HealthRegenMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipHealthRegen), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaMaxMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipManaMax), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaRegenMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipManaRegen), _ToolTipTextBuilder);
                _AddConditionalText(item.ManaPerKillMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipManaPerKill), _ToolTipTextBuilder);
                _AddConditionalText(item.ThreatMod, AutoLocalizeNumbers.Localize(LocIdx.ToolTipThreat), _ToolTipTextBuilder);
                _AddConditionalText(item.MagicFind, AutoLocalizeNumbers.Localize(LocIdx.ToolTipMagicFind), _ToolTipTextBuilder);

                if (item.ProtectionFlags != 0)
                {
                    _AddProtectionFlagsText(item.ProtectionFlags, _ToolTipTextBuilder);
                }

                // Needs both a charge capacity and charges left; a count of exactly 1 selects the
                // singular "charge" text, e.g. 3 gives the plural form.
                if (item.MaxCharges > 0 && item.Charges > 0)
                {
                    _ToolTipTextBuilder.Append(Html.Build(
                        Html.Break,
                        charges,
                        (charges == 1 ? AutoLocalizeNumbers.Localize(LocIdx.ToolTipCharge) : AutoLocalizeNumbers.Localize(LocIdx.ToolTipCharges))
                    ));
                }

                if (item.StackMax > 1)
                {
                    _ToolTipTextBuilder.Append(Html.Build(
                        Html.Break,
                        AutoLocalizeNumbers.Localize(
                            LocIdx.ToolTipMaxStack, item.StackMax
                        )
                    ));
                }

                // A non-empty alternate use text replaces the spell and skill lines. Those lines
                // are otherwise shown for items without a charge system or with charges remaining.
                var alternateUseText = item.AlternateUseText;
                if (!string.IsNullOrEmpty(alternateUseText))
                {
                    _AddGreyText(alternateUseText, _ToolTipTextBuilder);
                }
                else if (item.MaxCharges == 0 || item.Charges > 0)
                {
                    // The spell line comes first (isSkill false), then the skill line.
                    AddConditionalSkillText(false, item.UseSpellIndex, item.UseSpellLevel, _ToolTipTextBuilder);
                    AddConditionalSkillText(true, item.UseSkillIndex, item.UseSkillLevel, _ToolTipTextBuilder);
                }

                // Only the wrong-class and character-level failures add a warning; any other
                // response adds nothing here.
                var result = item.CanUse(player as YsPlayer, false);
                if (result == EItemUseResponse.FailWrongClass)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(LocIdx.ToolTipCantUseWrongGuild), _ToolTipTextBuilder);
                }
                else if (result == EItemUseResponse.FailCharLvl)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(LocIdx.ToolTipLevelReq, item.CharLevelRequirement), _ToolTipTextBuilder);
                }

                if (!item.CanTrade)
                {
                    _AddRedText(AutoLocalizeNumbers.Localize(LocIdx.ToolTipCantTrade), _ToolTipTextBuilder);
                }

                // ToString copies the text out while the lock is still held, so a later call
                // cannot overwrite it.
                return _ToolTipTextBuilder.ToString();
            }
        }

        /// <summary>
        /// Magic and Unique items get a quality prefix, while Normal ones get an empty one. Item
        /// types missing from the switch get no type line at all, and Ranged items use the
        /// two-handed weapon text.
        /// </summary>
        private void _AddEquipmentTypeText(IYsItemTooltipInfo item, StringBuilder sb)
        {
            var qualityText = string.Empty;
            switch (item.Quality)
            {
                case EItemQuality.Magic:
                    qualityText = AutoLocalizeNumbers.Localize(LocIdx.ToolTipMagic);
                    break;
                case EItemQuality.Unique:
                    qualityText = AutoLocalizeNumbers.Localize(LocIdx.ToolTipUnique);
                    break;
            }

            switch ((EItemType)item.ItemType)
            {
                case EItemType.CloseMelee:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(LocIdx.ToolTipWeapon)), sb);
                    break;
                case EItemType.Ranged:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(LocIdx.ToolTipWeapon2H)), sb);
                    break;
                case EItemType.Armor:
                case EItemType.Helm:
                case EItemType.Shield:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(LocIdx.ToolTipArmor)), sb);
                    break;
                case EItemType.Trinket:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(LocIdx.ToolTipTrinket)), sb);
                    break;
                case EItemType.Consumable:
                    _AddGreyText(Html.Build(qualityText, AutoLocalizeNumbers.Localize(LocIdx.ToolTipConsumable)), sb);
                    break;
            }
        }

        /// <summary>
        /// Any quality outside the three listed falls back to the normal colour.
        /// </summary>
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
            // The mode bits start at bit 5. E.g. flags 96 (bits 5 and 6) shift to 3, which selects
            // Standard and Elitist.
            protectionFlags >>= 5;

            // The mode names are framed by the "allows" text before them and the "mode" text after
            // them.
            sb.Append(Html.Build(Html.Break, AutoLocalizeNumbers.Localize(LocIdx.ToolTipFlagsAllows)));

            var count = 0;
            _AddProtectionFlagText(protectionFlags & 1,  AutoLocalizeNumbers.Localize(LocIdx.GameModeStandardShort), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 2,  AutoLocalizeNumbers.Localize(LocIdx.GameModeElitistShort), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 4,  AutoLocalizeNumbers.Localize(LocIdx.GameModeHardcoreShort), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 8,  AutoLocalizeNumbers.Localize(LocIdx.GameModeBrutalShort), ref count, sb);
            _AddProtectionFlagText(protectionFlags & 16, AutoLocalizeNumbers.Localize(LocIdx.GameModeSurvivalShort), ref count, sb);

            sb.Append(AutoLocalizeNumbers.Localize(LocIdx.ToolTipFlagsMode));
        }

        /// <summary>
        /// Commas go before every name after the first. Before the third name a line break plus
        /// three spaces is used instead of a space, e.g. "A, B,&lt;break&gt;   C, D". count is
        /// shared by ref across the five calls.
        /// </summary>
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

        /// <summary>
        /// Adds nothing when the spell or skill lookup returns null or when the level is outside 1
        /// to 12.
        /// </summary>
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

            sb.Append(Html.Build(Html.Break, AutoLocalizeNumbers.Localize(LocIdx.ToolTipUseLvlSkill, skillLvl, sd.Name)));
        }


        /// <summary>Only displays value if != 0.</summary>
        private void _AddConditionalText(int value, string format, StringBuilder sb, bool addSign = true)
        {
            // Value is passed as argument 0 to the localized format string; negative values
            // already carry their own "-". E.g. 5 with addSign gives "+" followed by the formatted
            // text.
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
            // Each red line starts on its own row and closes its colour span.
            sb.Append(Html.Build(Html.Break, Html.Span(BELRIRA.Assets.Colors.TooltipRed), value, Html.SpanClose));
        }

        private void _AddGreyText(string value, StringBuilder sb)
        {
            // Same as _AddRedText but in the tooltip grey; used for the type line and the
            // alternate use text.
            sb.Append(Html.Build(Html.Break, Html.Span(BELRIRA.Assets.Colors.TooltipGrey), value, Html.SpanClose));
        }
    }
}
