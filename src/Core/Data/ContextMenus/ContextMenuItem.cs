/*
 * Describes one menu entry (name, index and enabled flag) and reads or writes it as an
 * ASCII-prefixed name, a 7-bit index and a bool, in that order.
 */
namespace BELRIRA.Core.Data.ContextMenus
{
    /// <summary>
    /// Used for both plugins and server requests
    /// </summary>
    internal class ContextMenuItem
    {
        public readonly string Name;
        public readonly int Index;
        public readonly bool IsEnabled;

        internal static ContextMenuItem CreateSeparator()
        {
            // Separators are known by the name "-" alone, so IsSeparator is also true for any item
            // given that name.
            return new ContextMenuItem("-", 0, true);
        }
        public bool IsSeparator { get { return Name == "-"; } }

        public ContextMenuItem(string name, int index, bool isEnabled = true)
        {
            Name = name;
            Index = index;
            IsEnabled = isEnabled;
        }

        public ContextMenuItem(BELRIRA.Core.IO.IReader reader)
        {
            Name = reader.ReadAsciiPrefix();
            Index = reader.Read7BitInt();
            IsEnabled = reader.ReadBool();
        }

        internal void Serialize(BELRIRA.Core.IO.IWriter writer)
        {
            writer.WriteAsciiPrefix(Name);
            writer.Write7BitInt(Index);
            writer.Write(IsEnabled);
        }
    }
}
