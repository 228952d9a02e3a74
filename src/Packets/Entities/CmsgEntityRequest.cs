/*
 * Outgoing packet 96 listing serials. Each serial is preceded by a byte 1, and the list ends with
 * a byte 0. Both constructors write this same layout.
 */
using System.Collections.Generic;
using BELRIRA.Core;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Entities;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Entities
{
    internal class CmsgEntityRequest : SendPacket
    {
        internal CmsgEntityRequest(Serial serial)
            : base(96)
        {
            _Stream.Write((byte)1);
            _Stream.Write((int)serial);

            _Stream.Write((byte)0);
        }

        /// <summary>
        /// An empty sequence writes only the closing 0. Two serials write 1, s1, 1, s2, 0.
        /// </summary>
        internal CmsgEntityRequest(IEnumerable<Serial> serials)
            : base(96)
        {
            foreach (Serial serial in serials)
            {
                _Stream.Write((byte)1);
                _Stream.Write((int)serial);
            }

            _Stream.Write((byte)0);
        }
    }
}
