/*
 * Builds an account-note packet: the player serial as an int and the request as a byte, then
 * fields that depend on the request. Add sends the action as a 7-bit int plus the value and
 * comment. Delete sends only the note creation time as a long, or 0 when none is given. Edit sends
 * that time plus the value and comment. Any other request ends after the request byte.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Admin
{
    /// <summary>
    /// Used for both requesting all relevant account notes and modifying a selected accounts notes.
    /// </summary>
    public class CmsgAccountNote : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgAccountNote(Serial playerSerial, EAccountNoteRequest request, long? noteCreationTime = null, EAccountAction action = EAccountAction.None, string value = null, string comment = null) : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.AccountNote)
        {
            _Stream.Write((int)playerSerial);
            _Stream.Write((byte)request);
            switch (request)
            {
                case EAccountNoteRequest.Add:
                    _Stream.Write7BitInt((int)action);
                    _Stream.WriteAsciiPrefix(value);
                    _Stream.WriteAsciiPrefix(comment);
                    break;
                case EAccountNoteRequest.Delete:
                    _Stream.Write(noteCreationTime.HasValue ? noteCreationTime.Value : 0);
                    break;
                case EAccountNoteRequest.Edit:
                    _Stream.Write(noteCreationTime.HasValue ? noteCreationTime.Value : 0);
                    _Stream.WriteAsciiPrefix(value);
                    _Stream.WriteAsciiPrefix(comment);
                    break;
            }
        }
    }
}
