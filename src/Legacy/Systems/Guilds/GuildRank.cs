/*
 * Reads one guild rank from a server message: its ID, its title, whether the title is a prefix,
 * and its permissions, which arrive as an integer cast to EGuildPermission.
 */
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Systems.Guilds
{
    internal class GuildRank
    {
        internal readonly int ID;
        internal string Title;
        internal bool IsPrefix;
        internal EGuildPermission Permissions;

        internal GuildRank(IReader reader)
        {
            ID = reader.Read7BitInt();
            Title = reader.ReadAsciiPrefix();
            IsPrefix = reader.ReadBool();
            Permissions = (EGuildPermission)reader.Read7BitInt();
        }
    }
}
