/*
 * Records one achievement's unlock state for a character or an account, and writes it to or reads
 * it from a versioned binary stream. Serialize always writes the newest layout. The reading
 * constructor takes the stream's version to decide which unlock-time fields are present.
 */
using System;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Systems.Achievements
{
    class AchievementStatus
    {
        internal const int SerializationVersion = 7;
        internal const int SerializationVersionMinLoadable = 4;
        internal const int SerializationVersionAccountDatesCorrected = 5;
        internal const int SerializationVersionHasPlayedTimeSeconds = 6;          // New timetracker: Unlocked time is recorded as time played by the player instead of WallClock time
        internal const int SerializationVersionHasPlayedTimeSecondsFP = 7;        // New timetracker: Allowed for float accuracy with UintBits

        static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Despite the name, this holds whole days since Epoch: the setter truncates TotalDays and
        /// both getters call AddDays. So a time 36 hours after Epoch stores 1 and reads back as
        /// exactly one day after Epoch. Zero counts as no date recorded.
        /// </summary>
        int _UnlockedDateTimeValueSecondsUtc;
        float _UnlockedPlayedTimeSecondsFloatingPoint;

        public readonly bool IsAccount;
        public readonly uint ID;
        public int EventValue;
        public bool IsUnlocked;
        public bool HasUnlockedDate => _UnlockedDateTimeValueSecondsUtc != 0;
        public DateTime UnlockedDate => Epoch.AddDays(_UnlockedDateTimeValueSecondsUtc);
        public bool HasUnlockedPlayedTime => (_UnlockedPlayedTimeSecondsFloatingPoint != 0);

        public DateTime UnlockTimeUtc
        {
            get => Epoch.AddDays(_UnlockedDateTimeValueSecondsUtc);
            set => _UnlockedDateTimeValueSecondsUtc = (int)(value - Epoch).TotalDays;
        }

        public float UnlockPlayedTimeSeconds 
        {
            get => _UnlockedPlayedTimeSecondsFloatingPoint;
            set => _UnlockedPlayedTimeSecondsFloatingPoint = value;
        }

        public AchievementStatus(bool isAccount, uint id)
        {
            IsAccount = isAccount;
            ID = id;
        }

        /// <summary>
        /// Fields are read in exactly the order Serialize writes them, and unlock times are present
        /// only when IsUnlocked is true. Before version 6 there is no played time, so it stays 0.
        /// Version 6 stores it as a 7-bit integer, and version 7 and later store the float's bits
        /// as a uint.
        /// </summary>
        public AchievementStatus(IReader reader, int version)
        {
            IsAccount = reader.ReadBool();
            ID = reader.ReadUInt();
            EventValue = reader.Read7BitInt();
            IsUnlocked = reader.ReadBool();

            if (IsUnlocked)
            {
                _UnlockedDateTimeValueSecondsUtc = reader.Read7BitInt();
                if (version >= SerializationVersionHasPlayedTimeSeconds)
                {
                    if (version >= SerializationVersionHasPlayedTimeSecondsFP)
                        _UnlockedPlayedTimeSecondsFloatingPoint = reader.ReadUInt().ConvertToFloat();
                    else
                        _UnlockedPlayedTimeSecondsFloatingPoint = (float)reader.Read7BitInt();
                }
            }
        }

        /// <summary>
        /// Always produces the version 7 layout, so data written here must be read back with
        /// SerializationVersion. An older version number would skip or misread the played-time
        /// field and leave the reader out of step.
        /// </summary>
        public void Serialize(IWriter writer)
        {
            writer.Write(IsAccount);
            writer.Write(ID);
            writer.Write7BitInt(EventValue);
            writer.Write(IsUnlocked);

            if (IsUnlocked)
            {
                writer.Write7BitInt(_UnlockedDateTimeValueSecondsUtc);
                writer.Write(_UnlockedPlayedTimeSecondsFloatingPoint.ConvertToUInt());
            }
        }

        public override string ToString()
        {
            return $"ID={ID:D4} ({(IsAccount ? "Account" : "Character")}) Unlocked={IsUnlocked} Value={EventValue:X4}";
        }
    }
}
