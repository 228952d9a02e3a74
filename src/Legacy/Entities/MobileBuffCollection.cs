/*
 * Holds the buffs on one mobile and combines them, over YsBuff entries only, to answer combat
 * queries: flags are ORed, stat modifiers are summed and cast-failure chance is the maximum. Every
 * use of the list locks it. Removal takes two steps: Delete marks a buff, then ClearDeletedBuffs
 * removes marked entries and queues a buff update for a player. Write and Read stream the visible
 * buffs and send each type name only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities.Buffs;
using BELRIRA.Legacy.Entities.Yserbius.Buffs;
using BELRIRA.Legacy.Systems.Battle;

namespace BELRIRA.Legacy.Entities
{
  internal class MobileBuffCollection
  {
    private readonly IMobile _Mobile;
    private readonly List<ABuff> _Buffs = new List<ABuff>();

    /// <summary>
    /// State bits combine. For example, CANNOT_CHOOSE_ACTION_STATES is 2|4|16 = 22, so CONTROL
    /// blocks choosing an action but is not part of CANNOT_ACT_AT_ALL_STATES (6).
    /// </summary>
    public const int POISON = 0x00000001, INCAPACITATE = 0x00000002, PETRIFY = 0x00000004, BACKFIRE = 0x00000008, CONTROL = 0x00000010;
    public const int CANNOT_CHOOSE_ACTION_STATES = INCAPACITATE | PETRIFY | CONTROL;
    public const int CANNOT_ACT_AT_ALL_STATES = INCAPACITATE | PETRIFY;

    /// <summary>
    /// Protection bits reuse the state bit values, so a state mask can be tested against
    /// protections directly.
    /// </summary>
    public const int BLOCK_POISON = 0x00000001, BLOCK_INCAPACITATE = 0x00000002, BLOCK_PETRIFY = 0x00000004, BLOCK_BACKFIRE = 0x00000008, BLOCK_CONTROL = 0x00000010;
    public const int BLOCK_UNDEAD_LVL1 = 0x00000001, BLOCK_UNDEAD_LVL2 = 0x00000002, BLOCK_UNDEAD_LVL3 = 0x00000004, BLOCK_UNDEAD_LVL4 = 0x00000008;

    internal MobileBuffCollection( IMobile mobile )
    {
      _Mobile = mobile;
    }

    // only use readonly access
    private IEnumerable<T> GetBuffs<T>() where T:ABuff
    {
      // The lock stays held while the caller enumerates and is released when enumeration ends or
      // is disposed, so an early return from a foreach still frees it.
      lock ( _Buffs )
      {
        foreach ( var buff in _Buffs )
        {
          if ( buff is T )
            yield return buff as T;
        }
      }
    }

    // only use readonly access
    internal IEnumerable<ABuff> All()
    {
      lock ( _Buffs )
      {
        foreach ( var buff in _Buffs )
          yield return buff;
      }
    }

    /// <summary>
    /// Returns the first buff that is T or a subclass of T, or null if there is none.
    /// </summary>
    internal T GetBuffByType<T>() where T : YsBuff
    {
      lock ( _Buffs )
      {
        foreach ( var buff in _Buffs )
        {
          if ( buff is T )
            return buff as T;
        }
      }

      return null;
    }

    /// <summary>
    /// Unlike GetBuffByType, this matches the exact runtime type, so a subclass of buffType does
    /// not count.
    /// </summary>
    internal bool HasBuff( Type buffType )
    {
      lock ( _Buffs )
      {
        foreach ( var buff in _Buffs )
        {
          if ( buff.GetType() == buffType )
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// For example, one buff with POISON (1) and another with PETRIFY (4) give 5. With no YsBuff
    /// entries the result is 0.
    /// </summary>
    internal int AllStateFlags()
    {
      int all = 0;

      foreach ( var buff in GetBuffs<YsBuff>() )
      {
        all |= buff.StateFlags;
      }

      return all;
    }

    public int AllUndeadProtection()
    {
      int all = 0;

      foreach ( var buff in GetBuffs<YsBuff>() )
      {
        all |= buff.ProtectionAgainstUndead;
      }

      return all;
    }

    /// <summary>Does the target have any of these state flags.</summary>
    public bool HasAnyOfStateFlags( int stateFlags )
    {
      foreach ( var buff in GetBuffs<YsBuff>() )
      {
        if ( ( buff.StateFlags & stateFlags ) != 0 )
          return true;
      }

      return false;
    }

    /// <summary>Does the target have any of these protection flags.</summary>
    public bool HasAnyOfProtectionFlags( int stateFlags )
    {
      foreach ( var buff in GetBuffs<YsBuff>() )
      {
        if ( ( buff.ProtectionAgainstStates & stateFlags ) != 0 )
          return true;
      }

      return false;
    }

    internal int StrengthMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.StrengthMod );
    }

    internal int DefenseMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.DefenseMod );
    }

    internal int AgilityMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.AgilityMod );
    }

    internal int DexterityMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.DexterityMod );
    }

    internal int InitiativeMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.InitiativeMod );
    }

    public int ArmorPhysicalMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.AbsorbPhysicalDamage );
    }

    public int ArmorMagicalMod()
    {
      return GetBuffs<YsBuff>().Sum( d => d.AbsorbMagicDamage );
    }

    public int ChanceFlee()
    {
      return GetBuffs<YsBuff>().Sum( d => d.ChanceFleeMod );
    }

    public int ChanceCastFail()
    {
      // Takes the single highest chance rather than a sum. DefaultIfEmpty gives 0 when there are
      // no entries, where Max alone would throw.
      return GetBuffs<YsBuff>().Select( d => d.ChanceCastFail ).DefaultIfEmpty( 0 ).Max();
    }

    internal bool CanAttackBackRow()
    {
      foreach (var buff in GetBuffs<YsBuff>() )
      {
        if ( buff.CanAttackBackRow )
          return true;
      }

      return false;
    }

    /// <summary>
    /// Lowers MobileCount on every entry, including entries that are marked but not yet cleared.
    /// </summary>
    internal void RemoveMobileCount( int count )
    {
      lock ( _Buffs )
      {
        for ( int c = _Buffs.Count - 1 ; c >= 0 ; c-- )
        {
          _Buffs[c].MobileCount -= count;
        }
      }
    }

    public void AddBuff(ABuff buff, bool alwaysAllowMultiple = false)
    {
      // Matching is by exact runtime type. Older buffs are only marked here, and they are cleared
      // before the new buff is added, so the new buff is never removed along with them.
      if ( !alwaysAllowMultiple && !buff.AllowMultipleInstances )
      {
        lock ( _Buffs )
        {
          foreach ( var bff in _Buffs.Where( d => d.GetType() == buff.GetType() ) )
          {
            bff.Delete();
          }
        }
      }

      ClearDeletedBuffs();
      lock ( _Buffs )
      {
        _Buffs.Add( buff );
      }

      if (_Mobile is GenericPlayer player)
      {
        player.AddNextUpdate( ECharacterSerialization.Buffs );
      }
    }

    private void ClearDeletedBuffs()
    {
      lock ( _Buffs )
      {
        var deleted = false;
        for ( int c = 0 ; c < _Buffs.Count ; c++ )
        {
          if ( _Buffs[c].IsDeleted )
          {
            _Buffs.RemoveAt( c );
            // Stepping back re-checks the slot the next entry moved into. For example, with marked
            // entries at 0 and 1, removing index 0 moves the second entry to 0, and c goes to -1
            // and then back to 0.
            c--;
            deleted = true;
          }
        }

        if ( deleted )
        {
          if ( _Mobile is GenericPlayer player )
          {
            player.AddNextUpdate( ECharacterSerialization.Buffs );
          }
        }
      }
    }

    public void RemoveAllBuffs()
    {
      lock ( _Buffs )
      {
        for ( int c = 0 ; c < _Buffs.Count ; c++ )
        {
          _Buffs[c].Delete();
        }
      }

      ClearDeletedBuffs();
    }

    public void RemoveBuffsWithTheseStateFlags(int stateFlags)
    {
      lock ( _Buffs )
      {
        for ( int c = 0 ; c < _Buffs.Count ; c++ )
        {
          var buff = _Buffs[c] as YsBuff;
          if ( buff != null && ( buff.StateFlags & stateFlags ) != 0 )
          {
            buff.Delete();
          }
        }
      }

      ClearDeletedBuffs();
    }

    public void TickBuffsInCombat( IRoundPacket roundPacket )
    {
      lock ( _Buffs )
      {
        for ( int c = 0 ; c < _Buffs.Count ; c++ )
        {
          // Marked buffs are skipped so a buff deleted earlier in this pass does not tick. Buffs
          // that a tick marks are removed by the cleanup call after the loop.
          if ( _Buffs[c].DoesTicks && !_Buffs[c].IsDeleted )
          {
            _Buffs[c].DoTickInCombat( _Mobile, roundPacket );
          }
        }
      }

      ClearDeletedBuffs();
    }

    public void TickBuffsOutOfCombat()
    {
      lock ( _Buffs )
      {
        for ( int c = 0 ; c < _Buffs.Count ; c++ )
        {
          if ( _Buffs[c].DoesTicks && !_Buffs[c].IsDeleted )
          {
            _Buffs[c].DoTickOutOfCombat( _Mobile );
          }
        }
      }

      ClearDeletedBuffs();
    }

    private const int NEW_TYPE = 127;

    private readonly List<Type> _TypeCache = new List<Type>();

    public void Write( IWriter writer )
    {
      // The table is rebuilt on each call, so type indices only have meaning within one stream.
      _TypeCache.Clear();

      lock ( _Buffs )
      {
        // This count has to skip hidden buffs the same way the loop does, or Read would expect
        // more entries than were written.
        writer.Write7BitInt( _Buffs.Where( d => !d.HideFromClients ).Count() );

        foreach ( var b in _Buffs )
        {
          if ( b.HideFromClients )
            continue;

          // A first-seen type writes 127, then its name, then its new index. For example, buffs X,
          // X, Y write 3, then 127 "X" 0 data, 0 data, 127 "Y" 1 data.
          int typeIdx = _TypeCache.IndexOf( b.SerializeAsType );
          if ( typeIdx == -1 )
          {
            writer.Write7BitInt( NEW_TYPE );
            writer.WriteAsciiPrefix( b.SerializeAsType.ToString() );
            _TypeCache.Add( b.SerializeAsType );
            typeIdx = _TypeCache.Count - 1;
          }

          writer.Write7BitInt( typeIdx );
          b.Write( writer );
        }
      }
    }

    public void Read( IReader reader )
    {
      _TypeCache.Clear();

      RemoveAllBuffs();

      int count = reader.Read7BitInt();
      // The reader is the only constructor argument, which matches ABuff(IReader), so each new
      // buff reads its own fields next.
      object[] values = { reader };
      for ( int c = 0 ; c < count ; c++ )
      {
        int typeIdx = reader.Read7BitInt();

        if ( typeIdx == NEW_TYPE )
        {
          Type type = Type.GetType( reader.ReadAsciiPrefix() );
          // Before anything is built, this rejects names that do not resolve, abstract types and
          // types that are not buffs.
          if ( type == null || type.IsAbstract || !typeof( ABuff ).IsAssignableFrom( type ) )
            throw new System.IO.InvalidDataException( "Unknown buff type." );

          _TypeCache.Add( type );

          typeIdx = reader.Read7BitInt();
        }

        // This also catches an index for a type not yet announced in this stream.
        if ( typeIdx < 0 || typeIdx >= _TypeCache.Count )
          throw new System.IO.InvalidDataException( "Invalid buff type index." );

        ABuff buff = Reflections.Create<ABuff>( _TypeCache[typeIdx], values );
        // Passing true keeps several saved buffs of one type instead of having each one replace
        // the last.
        AddBuff( buff, true );
      }
    }
  }
}
