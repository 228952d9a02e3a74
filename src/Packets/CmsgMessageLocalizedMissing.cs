/*
 * Sends a localized index as a 7-bit int, then a bool telling whether a 7-bit subindex follows.
 * For example, locidx 5 with no subindex writes 5 and then false.
 */
namespace BELRIRA.Packets
{
    internal class CmsgMessageLocalizedMissing : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgMessageLocalizedMissing(int locidx, int? subindex = null)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.MessageLocalizedMissing)
        {
            _Stream.Write7BitInt(locidx);
            if (!subindex.HasValue)
            {
                _Stream.Write(false);
                return;
            }
            _Stream.Write(true);
            _Stream.Write7BitInt(subindex.Value);
        }
    }
}
