/*
 * A table row for one guild member, showing the name, character description, the rank title
 * supplied by the caller and the last-online text. The row is tinted by the member's chat color,
 * read as a character class.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Legacy.Systems.Guilds;

namespace BELRIRA.Legacy.Client.UI.Social.TavernGuild
{
    internal class UiTableRowGuildMember : Core.UI.Controls.TableRow
    {
        internal readonly int Serial;
        internal readonly string Name;
        internal readonly int RankID;
        internal readonly bool IsOnline;

        private Color _Hue;

        internal UiTableRowGuildMember(GuildMember m, string rankTitle) : base
        (
            new string[]
            {
                m.Name,
                m.CharacterDescription,
                rankTitle,
                m.GetSimpleLastOnline()
            }
        )
        {
            _Hue = BELRIRA.Assets.Colors.GetColorFromClassDark((Legacy.Assets.Constants.ECharacterClass)(byte)m.ChatColor);
            Serial = (int)m.Serial;
            Name = m.Name;
            RankID = m.Rank;
            IsOnline = m.IsOnline;
        }

        /// <summary>
        /// Replaces whatever hue the base row passes in with the stored class color.
        /// </summary>
        protected override void DoHue(ref Color? hue)
        {
            hue = _Hue;
        }
    }
}
