/*
 * Flag kinds for social records. Setting both combines to 0b11 (3).
 */
using System;

namespace BELRIRA.Legacy.Systems.Social.Records
{
    [Flags]
    internal enum ERecordType
    {
        RecordOnly = 0b01,
        SpeedRun = 0b10,
    }
}
