/*
 * A buff holding stat modifiers, protection bit flags and a back-row attack flag, serialized after
 * the base ABuff data as tag/value pairs and rendered as an HTML tooltip. The reader constructor
 * and Write share the tag numbers 1 to 13 and the terminating tag 0, so the two must change
 * together. Tooltip text is built in one static StringBuilder shared by every instance under a
 * lock.
 */
using System;
using System.Text;

using BELRIRA.Assets;
using BELRIRA.Core.IO;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Buffs;

namespace BELRIRA.Legacy.Entities.Yserbius.Buffs
{
   internal class YsBuff : ABuff
   {
      #region Static

      /// <summary>
      /// Shared by all instances; GenerateToolTipText holds the lock while it clears, fills and
      /// calls ToString, so each caller gets its own finished string.
      /// </summary>
      private static StringBuilder _ToolTipTextBuilder = new StringBuilder();

      #endregion

      #region Overrides of ABuff

      public override String GenerateToolTipText(GenericPlayer player)
      {
         lock (_ToolTipTextBuilder)
         {
            if (_ToolTipTextBuilder == null)
            {
               _ToolTipTextBuilder = new StringBuilder();
            }
            // The builder is reused, so without Clear the previous tooltip's text would stay at
            // the front.
            _ToolTipTextBuilder.Clear();
            _ToolTipTextBuilder.Append(Name);
            if (!String.IsNullOrEmpty(Description))
            {
               _ToolTipTextBuilder.Append("<br/>" + Description);
            }
            _ToolTipTextBuilder.Append(Html.SpanSmall(Colors.White, false));
            // A line is added only for a non-zero value, with "+" before positive values;
            // StrengthMod 3 gives "+3 Strength", -2 gives "-2 Strength".
            AddConditionalText(StrengthMod, "{0} Strength", _ToolTipTextBuilder);
            AddConditionalText(DefenseMod, "{0} Defense", _ToolTipTextBuilder);
            AddConditionalText(AgilityMod, "{0} Agility", _ToolTipTextBuilder);
            AddConditionalText(InitiativeMod, "{0} Initiative", _ToolTipTextBuilder);
            AddConditionalText(DexterityMod, "{0} Dexterity", _ToolTipTextBuilder);
            AddConditionalText(AbsorbPhysicalDamage, "{0} Damage Absorb", _ToolTipTextBuilder);
            AddConditionalText(AbsorbMagicDamage, "{0} Magical Armor", _ToolTipTextBuilder);
            // Display only: ChanceFleeMod 2 is shown as "+30 Chance to Flee", while the stored
            // value stays 2.
            AddConditionalText(ChanceFleeMod*15, "{0} Chance to Flee", _ToolTipTextBuilder);
            // The value shown goes through MathUtility.BoundInt with 0 and 100; the stored
            // ChanceCastFail is left as it is.
            AddConditionalText(MathUtility.BoundInt(ChanceCastFail, 0, 100),
                               "{0} Chance Cast Fail", _ToolTipTextBuilder);
            if (ProtectionAgainstStates != 0)
            {
               AddProtectionFlagsText(ProtectionAgainstStates, _ToolTipTextBuilder);
            }
            if (ProtectionAgainstUndead != 0)
            {
               AddProtectionFlagsText(ProtectionAgainstUndead, _ToolTipTextBuilder, "undead");
            }
            if (CanAttackBackRow)
            {
               _ToolTipTextBuilder.Append("<br/>You can attack enemies in the rear.");
            }
            // "turn" is used only for exactly 1; a zero or negative count adds no line.
            if (_TurnsRemaining > 0)
            {
               _ToolTipTextBuilder.Append(String.Format("<br/>{0} {1} remaining.", _TurnsRemaining,
                                                        _TurnsRemaining > 1 ? "turns" : "turn"));
            }
            return _ToolTipTextBuilder.ToString();
         }
      }

      #endregion

      /// <summary>
      /// Names the set bits among the five lowest, in fixed order, after "Resists" and an optional
      /// qualifier; higher bits are ignored. Flags 5 give "Resists poison, petrify".
      /// </summary>
      private static void AddProtectionFlagsText(Int32 protectionFlags, StringBuilder sb, String additionalText = null)
      {
         sb.Append("<br/>Resists ");
         if (!String.IsNullOrEmpty(additionalText))
         {
            sb.Append(additionalText + " ");
         }
         Int32 count = 0;
         AddProtectionFlagText(protectionFlags & 1, "poison", ref count, sb);
         AddProtectionFlagText(protectionFlags & 2, "incapacitate", ref count, sb);
         AddProtectionFlagText(protectionFlags & 4, "petrify", ref count, sb);
         AddProtectionFlagText(protectionFlags & 8, "backfire", ref count, sb);
         AddProtectionFlagText(protectionFlags & 16, "control", ref count, sb);
      }

      /// <summary>
      /// count is the number of names already written. Each name after the first gets a comma; the
      /// third starts on a new indented line instead of after a space. Flags 31 give "poison,
      /// incapacitate," then a break and "   petrify, backfire, control".
      /// </summary>
      private static void AddProtectionFlagText(Int32 flag, String flagName, ref Int32 count, StringBuilder sb)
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
            ++count;
         }
      }

      /// <summary>
      /// With addSign false no "+" is added; negative values still show the minus that formatting
      /// gives them.
      /// </summary>
      private static void AddConditionalText(int value, String format, StringBuilder sb, bool addSign = true)
      {
         if (value != 0)
         {
            sb.Append(Html.Break);
            if (addSign)
            {
               sb.Append(value > 0 ? "+" : "");
            }
            sb.AppendFormat(format, value);
         }
      }

      #region Properties

      public override Type SerializeAsType
      {
         get { return typeof (YsBuff); }
      }

      public Int32 StrengthMod { get; protected set; }
      public Int32 DefenseMod { get; protected set; }
      public Int32 AgilityMod { get; protected set; }
      public Int32 InitiativeMod { get; protected set; }
      public Int32 DexterityMod { get; protected set; }
      public Int32 AbsorbPhysicalDamage { get; protected set; }
      public Int32 AbsorbMagicDamage { get; protected set; }
      public Int32 ChanceFleeMod { get; protected set; }
      public Int32 ChanceCastFail { get; protected set; }
      /// <summary>
      /// Bit flags read by AddProtectionFlagsText: 1 poison, 2 incapacitate, 4 petrify, 8 backfire,
      /// 16 control.
      /// </summary>
      public Int32 ProtectionAgainstStates { get; protected set; }
      public Int32 ProtectionAgainstUndead { get; protected set; }
      public virtual bool CanAttackBackRow { get; protected set; }
      /// <summary>
      /// Serialized under tag 13 but not shown in the tooltip.
      /// </summary>
      public virtual int StateFlags { get; private set; }

      #endregion

      protected YsBuff()
      {
      }

      /// <summary>
      /// After the base data, reads a tag and then the value for that tag, until tag 0. An unknown
      /// tag reads no value, so the next number is taken as a tag. Absent fields keep 0 or false,
      /// which matches Write skipping those values.
      /// </summary>
      internal YsBuff(IReader reader) : base(reader)
      {
         while (true)
         {
            switch (reader.Read7BitInt())
            {
               case 0:
                  return;
               case 1:
                  StrengthMod = reader.Read7BitInt();
                  break;
               case 2:
                  DefenseMod = reader.Read7BitInt();
                  break;
               case 3:
                  AgilityMod = reader.Read7BitInt();
                  break;
               case 4:
                  InitiativeMod = reader.Read7BitInt();
                  break;
               case 5:
                  DexterityMod = reader.Read7BitInt();
                  break;
               case 6:
                  AbsorbPhysicalDamage = reader.Read7BitInt();
                  break;
               case 7:
                  AbsorbMagicDamage = reader.Read7BitInt();
                  break;
               case 8:
                  ChanceFleeMod = reader.Read7BitInt();
                  break;
               case 9:
                  ChanceCastFail = reader.Read7BitInt();
                  break;
               case 10:
                  ProtectionAgainstStates = reader.Read7BitInt();
                  break;
               case 11:
                  ProtectionAgainstUndead = reader.Read7BitInt();
                  break;
               case 12:
                  // Tag 12 holds a bool, not a 7-bit int, to match the bool overload of WriteMod.
                  CanAttackBackRow = reader.ReadBool();
                  break;
               case 13:
                  StateFlags = reader.Read7BitInt();
                  break;
            }
         }
      }

      #region Overrides of ABuff

      /// <summary>
      ///   Writes this data structure to the provided binary writer.
      /// </summary>
      public override void Write(IWriter writer)
      {
         // Base data goes first, matching the constructor's base(reader) call that runs before its
         // tag loop.
         base.Write(writer);
         WriteMod(writer, 1, StrengthMod);
         WriteMod(writer, 2, DefenseMod);
         WriteMod(writer, 3, AgilityMod);
         WriteMod(writer, 4, InitiativeMod);
         WriteMod(writer, 5, DexterityMod);
         WriteMod(writer, 6, AbsorbPhysicalDamage);
         WriteMod(writer, 7, AbsorbMagicDamage);
         WriteMod(writer, 8, ChanceFleeMod);
         WriteMod(writer, 9, ChanceCastFail);
         WriteMod(writer, 10, ProtectionAgainstStates);
         WriteMod(writer, 11, ProtectionAgainstUndead);
         WriteMod(writer, 12, CanAttackBackRow);
         WriteMod(writer, 13, StateFlags);
         // Terminating tag that ends the reader's loop; without it the reader would read following
         // data as tags.
         writer.Write7BitInt(0x0);
      }

      #endregion

      /// <summary>
      /// Zero values are not written; the reader leaves them at their default 0, so they round-trip
      /// unchanged.
      /// </summary>
      private void WriteMod(IWriter writer, int modPrefix, int modValue)
      {
         if (modValue != 0)
         {
            writer.Write7BitInt(modPrefix);
            writer.Write7BitInt(modValue);
         }
      }

      /// <summary>
      /// False is not written; true writes the tag and then the bool.
      /// </summary>
      private void WriteMod(IWriter writer, int modPrefix, bool modValue)
      {
         if (modValue)
         {
            writer.Write7BitInt(modPrefix);
            writer.Write(modValue);
         }
      }
   }
}
