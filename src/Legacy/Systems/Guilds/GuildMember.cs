/*
 * Keeps one guild member's details, filled and refreshed from server messages, and turns the
 * last-online time into a short localized text.
 */
using System;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Systems.Guilds
{
    internal class GuildMember
    {
        internal Serial Serial;
        internal string Name;
        internal string CharacterDescription;
        internal bool IsOnline;
        internal DateTime LastOnline;
        internal int Rank;
        internal ushort ChatColor;

        internal GuildMember(Serial serial)
        {
            Serial = serial;
        }

        /// <summary>
        /// Reads a full member record. The last-online timestamp is sent only for offline members,
        /// so for an online member LastOnline keeps its previous value.
        /// </summary>
        internal void Update(IReader reader)
        {
            Name = reader.ReadAsciiPrefix();
            CharacterDescription = reader.ReadAsciiPrefix();
            ChatColor = reader.ReadUShort();
            IsOnline = reader.ReadBool();
            if (!IsOnline)
            {
                LastOnline = DateTime.FromBinary(reader.ReadLong());
            }
            Rank = reader.Read7BitInt();
        }

        /// <summary>
        /// A shorter update carrying only the online flag and, when offline, the timestamp, in the
        /// same layout Update reads just before Rank.
        /// </summary>
        internal void UpdateOnline(IReader reader)
        {
            IsOnline = reader.ReadBool();
            if (!IsOnline)
            {
                LastOnline = DateTime.FromBinary(reader.ReadLong());
            }
        }

        /// <summary>
        /// Picks the smallest unit whose limit is not yet reached and truncates the count. For
        /// example, 90 minutes since last online is 1.5 hours and is reported through the hours
        /// text as 1. At 30 days or more, a fixed text with no number is returned.
        /// </summary>
        internal string GetSimpleLastOnline()
        {
            if (IsOnline)
                return (string)AutoLocalizeNumbers.Localize(207);

            TimeSpan since = DateTime.UtcNow - LastOnline;

            if (since.TotalMinutes < 60.0)
                return AutoLocalizeNumbers.Localize(192, (int)since.TotalMinutes);

            if (since.TotalHours < 24.0)
                return AutoLocalizeNumbers.Localize(191, (int)since.TotalHours);

            if (since.TotalDays < 30.0)
                return AutoLocalizeNumbers.Localize(190, (int)since.TotalDays);

            return (string)AutoLocalizeNumbers.Localize(189);
        }
    }
}
