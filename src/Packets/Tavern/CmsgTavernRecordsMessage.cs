/*
 * Builds records requests. The private constructor writes a one-byte ESocialRecordsMsgType, and
 * the factories, which return ISendPacket, append their fields.
 */
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Tavern
{
    internal class CmsgTavernRecordsMessage : SendPacket
    {
        private CmsgTavernRecordsMessage(ESocialRecordsMsgType msgType) : base(151)
        {
            _Stream.Write((byte)msgType);
        }

        /// <summary>
        /// The index request carries only the type byte.
        /// </summary>
        internal static ISendPacket RequestIndex()
        {
            var packet = new CmsgTavernRecordsMessage(ESocialRecordsMsgType.Cmsg_RecordIndex_Request);
            return packet;
        }

        /// <summary>
        /// The record list request adds the ID and then the page, both as 7-bit ints.
        /// </summary>
        internal static ISendPacket RequestRecordList(int id, int page)
        {
            var packet = new CmsgTavernRecordsMessage(ESocialRecordsMsgType.Cmsg_RecordListPage_Request);
            packet._Stream.Write7BitInt(id);
            packet._Stream.Write7BitInt(page);
            return packet;
        }
    }
}
