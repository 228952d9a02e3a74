/*
 * Reads one guild's listing entry from a server message: ID, name, abbreviation, description,
 * member count and whether it accepts join requests. They are taken in exactly that order, which
 * must match the sender's layout.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Systems.Guilds
{
    internal class GuildCensus
    {
        internal readonly int ID;
        internal readonly string Name;
        internal readonly string Abbreviation;
        internal readonly string Description;
        internal readonly int CountMembers;
        internal readonly bool AllowRequests;

        internal GuildCensus(IReader reader)
        {
            ID = reader.Read7BitInt();
            Name = reader.ReadAsciiPrefix();
            Abbreviation = reader.ReadAsciiPrefix();
            Description = reader.ReadAsciiPrefix();
            CountMembers = reader.Read7BitInt();
            AllowRequests = reader.ReadBool();
        }
    }
}
