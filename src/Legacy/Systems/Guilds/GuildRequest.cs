/*
 * Reads one pending guild join request from a server message: the requester's Serial, read as an
 * int, followed by the name.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Systems.Guilds
{
    internal class GuildRequest
    {
        internal readonly Serial Serial;
        internal readonly string Name;

        internal GuildRequest(IReader reader)
        {
            Serial = (Serial)reader.ReadInt();
            Name = reader.ReadAsciiPrefix();
        }
    }
}
