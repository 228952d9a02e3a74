/*
 * Parses a message of account notes. The constructor reads the player serial, the account name and
 * the note count, and keeps the same PacketReader in _Reader. GetNote then reads one note per call
 * from that reader, so notes must be pulled in order before the reader is used for anything else.
 */
using System;
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Admin
{
    public class SmsgAccountNote : RecvPacket
    {
        internal readonly Serial PlayerSerial;
        internal readonly string AccountName;
        internal readonly int NoteCount;

        private readonly PacketReader _Reader;
        /// <summary>
        /// Counts the notes already read; once it reaches NoteCount, GetNote reads nothing more.
        /// </summary>
        private int _CurrentNoteIndex;

        internal SmsgAccountNote(PacketReader reader)
        {
            _Reader = reader;
            PlayerSerial = (Serial)reader.ReadInt();
            AccountName = reader.ReadAsciiPrefix();
            NoteCount = reader.Read7BitInt();
            _CurrentNoteIndex = 0;
        }

        internal bool GetNote(out EAccountAction noteType, out string value, out string comment,
                              out DateTime created, out DateTime modified, out string addedBy)
        {
            // Each call reads one note's six fields in wire order. With NoteCount 2, the third
            // call reads nothing and returns false.
            if (_CurrentNoteIndex < NoteCount)
            {
                noteType = (EAccountAction)_Reader.Read7BitInt();
                value = _Reader.ReadAsciiPrefix();
                comment = _Reader.ReadAsciiPrefix();
                created = DateTime.FromBinary(_Reader.ReadLong());
                modified = DateTime.FromBinary(_Reader.ReadLong());
                addedBy = _Reader.ReadAsciiPrefix();
                _CurrentNoteIndex++;
                return true;
            }
            // Past the last note every output gets null or a default value, so callers can loop
            // until the method returns false.
            noteType = EAccountAction.None;
            value = null;
            comment = null;
            created = default(DateTime);
            modified = default(DateTime);
            addedBy = null;
            return false;
        }
    }
}
