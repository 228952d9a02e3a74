/*
 * Serializes updated character data into one outgoing message. The fields go out in this order:
 * epithet, seven appearance values, four attribute allocations, then the spell and skill
 * allocation lists.
 */
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;

namespace BELRIRA.Packets.Gallery
{
    public class CmsgKeepUpdate : SendPacket
    {
        internal CmsgKeepUpdate(string epithet, ushort[] appearance, byte[] attribPtAllocs
                        ,List<PointAllocation> spells, List<PointAllocation> skills)
        : base(129)
        {
            _Stream.WriteAsciiPrefix(epithet);

            // Here appearance values are written with Write, not Write7BitInt as in
            // CmsgGalleryCreate, and they come before the attributes.
            for (int i = 0; i < 7; i++)
            {
                _Stream.Write(appearance[i]);
            }

            for (int i = 0; i < 4; i++)
            {
                _Stream.Write(attribPtAllocs[i]);
            }

            WriteSpellPts(spells);
            WriteSpellPts(skills);
        }

        /// <summary>
        /// Uses the same scheme as CmsgGalleryCreate: a ushort count of entries with points above
        /// zero, then an index and points pair for each of them.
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
