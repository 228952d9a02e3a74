/*
 * Base for status effects on a mobile. It holds the display name, description, icon reference and
 * remaining turns, and by default a buff is single-instance, does not tick and is shown to
 * clients. Subclasses override the virtual flags and tick hooks. Write and the IReader constructor
 * use the same field order, because each one reads back exactly what the other wrote.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Entities.Buffs
{
  internal abstract class ABuff
  {
    public virtual string Name { get; private set; }
    public virtual string Description { get; private set; }
    public virtual int IconFile { get; private set; }
    public virtual int IconIndex { get; private set; } = 0xFFFF;

    protected int _TurnsRemaining = 0;

    public virtual bool EndsWithCombat => false;
    public virtual bool AllowMultipleInstances => false;
    public virtual bool HideFromClients => false;

    public bool IsDeleted { get; private set; } = false;
    public virtual int MobileCount { get; set; } = 1;

    /// <summary>
    /// This only marks the buff. The owning collection drops marked buffs on its next cleanup pass,
    /// so a deleted buff can stay in the list for a short time.
    /// </summary>
    public void Delete()
    {
      IsDeleted = true;
    }

    public abstract System.Type SerializeAsType { get; }

    protected ABuff()
    {
    }

    public virtual string GenerateToolTipText( GenericPlayer player )
    {
      return "ABuff.GenerateToolTipText";
    }

    public virtual bool DoesTicks => false;
    public virtual void DoTickInCombat( IMobile m, BELRIRA.Legacy.Systems.Battle.IRoundPacket roundPacket )
    {
    }

    public virtual void DoTickOutOfCombat( IMobile m )
    {
    }

    internal virtual bool ReplaceWith( params object[] values )
    {
      return true;
    }

    public virtual void Write( IWriter writer )
    {
      writer.WriteAsciiPrefix( Name );
      writer.WriteAsciiPrefix( Description );
      writer.Write7BitInt( IconFile );
      writer.Write7BitInt( IconIndex );
      // An override that writes more fields must write them after this base call, in the same
      // order its reader constructor reads them.
      writer.Write7BitInt( _TurnsRemaining );
    }

    public ABuff( IReader reader )
    {
      Name = reader.ReadAsciiPrefix();
      Description = reader.ReadAsciiPrefix();
      IconFile = reader.Read7BitInt();
      IconIndex = reader.Read7BitInt();
      _TurnsRemaining = reader.Read7BitInt();
    }
  }
}
