/*
 * Serializes a new character's choices into one outgoing message. The fields go out in this order:
 * slot, name and epithet, race, class and alignment bytes, four attribute allocations, seven
 * appearance values, then the spell and skill allocation lists.
 */
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;

namespace BELRIRA.Packets.Gallery
{
    public class CmsgGalleryCreate : SendPacket
    {
        internal CmsgGalleryCreate(int slot, string name, string epithet
                          ,ECharacterRace race, ECharacterClass charClass, ECharacterAlignment align
                          ,byte[] attribPtAllocs, ushort[] appearance
                          ,List<PointAllocation> spells, List<PointAllocation> skills)
        : base(68)
        {
            // In the default unchecked context the slot is narrowed to ushort, so 65536 would go
            // out as 0.
            _Stream.Write((ushort)slot);

            _Stream.WriteAsciiPrefix(name);
            _Stream.WriteAsciiPrefix(epithet);

            _Stream.Write((byte)race);
            _Stream.Write((byte)charClass);
            _Stream.Write((byte)align);

            // attribPtAllocs must hold at least 4 entries and appearance at least 7, or these
            // loops throw IndexOutOfRangeException.
            for (int i = 0; i < 4; i++)
            {
                _Stream.Write(attribPtAllocs[i]);
            }

            for (int i = 0; i < 7; i++)
            {
                _Stream.Write7BitInt(appearance[i]);
            }

            WriteSpellPts(spells);
            WriteSpellPts(skills);
        }

        /// <summary>
        /// Writes, as a ushort, the count of entries with points above zero, then an index and
        /// points pair for each such entry in list order. Points [0,2,0,5] give a count of 2 and
        /// two pairs.
        /// </summary>
        private void WriteSpellPts(List<PointAllocation> spells)
        {
            ushort usedCount = (ushort)spells.Where(d => d.PtsAllocated > 0).Count();
            _Stream.Write(usedCount);
            if (usedCount > 0)
            {
                foreach (PointAllocation d in spells)
                {
                    if (d.PtsAllocated > 0)
                    {
                        _Stream.Write(d.Index);
                        _Stream.Write(d.PtsAllocated);
                    }
                }
            }
        }
    }
}
