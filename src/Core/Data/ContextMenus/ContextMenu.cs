/*
 * Holds a titled menu for one serial and moves it to and from a stream. The reader constructor and
 * Serialize use the same field order: an int menu identifier, an int serial, an ASCII-prefixed
 * title, then each item preceded by a true flag, with a false flag closing the list.
 */
namespace BELRIRA.Core.Data.ContextMenus
{
    /// <summary>
    /// Used for both plugins and server requests
    /// </summary>
    internal class ContextMenu
    {
        internal readonly string Title;
        internal readonly Serial Serial;
        internal int MenuIdentifier { get; set; }
        internal global::System.Collections.Generic.List<ContextMenuItem> Items { get { return _Items; } }
        protected global::System.Collections.Generic.List<ContextMenuItem> _Items = new global::System.Collections.Generic.List<ContextMenuItem>();

        internal ContextMenu(BELRIRA.Core.IO.IReader reader)
        {
            MenuIdentifier = reader.ReadInt();
            Serial = (Serial)reader.ReadInt();
            Title = reader.ReadAsciiPrefix();
            // Items are read until a false flag, so a menu with zero items is just a lone false
            // after the title.
            while (reader.ReadBool()) { _Items.Add(new ContextMenuItem(reader)); }
        }

        internal void Serialize(BELRIRA.Core.IO.IWriter writer)
        {
            writer.Write(MenuIdentifier);
            writer.Write((int)Serial);
            writer.WriteAsciiPrefix(Title);
            foreach (ContextMenuItem item in _Items)
            {
                writer.Write(true);
                item.Serialize(writer);
            }
            writer.Write(false);
        }

        /// <summary>
        /// Returns this so calls chain, e.g. AddMenuItem(a).AddMenuSeparator().
        /// </summary>
        public ContextMenu AddMenuItem(ContextMenuItem item)
        {
            _Items.Add(item);
            return this;
        }
        public ContextMenu AddMenuSeparator()
        {
            _Items.Add(ContextMenuItem.CreateSeparator());
            return this;
        }

        public ContextMenu(string title, Serial serial)
        {
            Title = title;
            // -1 marks a menu built in code rather than read from a stream.
            MenuIdentifier = -1;
            Serial = serial;
        }
    }
}
