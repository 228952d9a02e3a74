/*
 * Displays rows of text in fixed-width columns with an optional header, and implements IScrollable
 * so that a child ScrollBar can scroll it. Each row is rendered to text once, when it is added or
 * set, using the column widths at that time, and its height is added to a running total that gives
 * ScrollMax. Drawing and hit-testing both walk the rows from the scroll offset, subtracting each
 * row's height in turn. Selection changes and hover changes are reported through the two events,
 * with -1 meaning no row. Column widths can only be changed while the table is empty and has no
 * header.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Core.UI.Controls
{
    /// <summary>
    /// A legacy-style UI Table
    /// </summary>
    internal class UiLegacyTable<T> : AControl, IScrollable where T : TableRow
    {
        /// <summary>
        /// Both events pass the table and a row index; the index is -1 when there is no row.
        /// </summary>
        internal event Action<UiLegacyTable<T>, int> EventSelectionChanged;
        internal event Action<UiLegacyTable<T>, int> EventOverRowChanged;

        private AControl _ScrollBarChild;

        private int _ContentScrollY;
        private int _Selected;

        private int[] _ColumnWidths;
        private List<T> _Rows;
        private TableRow _Header;

        private const int MARGIN = 2;
        private int _ContentTotalHeight;
        /// <summary>
        /// Fixed to the Height given to the constructor, so later changes to Height do not change
        /// scrolling.
        /// </summary>
        private readonly int _ContentVisibleHeight;

        internal override bool HandlesMouseInput { get { return true; } }

        public bool ScrollIsAtMax { get { return ScrollValue >= ScrollMax; } }

        /// <summary>
        /// The content height includes a margin of 2 above and below. Example: total 300 and
        /// visible 100 give 204. The result is negative when the content fits.
        /// </summary>
        public int ScrollMax { get { return (_ContentTotalHeight + MARGIN * 2) - _ContentVisibleHeight; } }

        public int ScrollValue
        {
            get { return _ContentScrollY; }
            set
            {
                // The upper clamp runs first, so a negative ScrollMax still ends at 0.
                if (value > ScrollMax) { value = ScrollMax; }
                if (value < 0) { value = 0; }
                _ContentScrollY = value;
            }
        }

        public int VisibleHeight { get { return _ContentVisibleHeight; } }

        internal T this[int index]
        {
            get
            {
                // Returns null for out-of-range indexes instead of throwing.
                if (index < 0 || index >= RowCount) { return null; }
                return _Rows[index];
            }
        }

        internal int ColumnCount { get; private set; }
        internal int RowCount { get { return _Rows.Count; } }

        /// <summary>
        /// Runs the drawing pass with drawing turned off, so it counts the rows that fit at the
        /// current scroll position.
        /// </summary>
        internal int RowCountVisible { get { return DrawAndCountVisibleRows(null, Point.Zero, false); } }

        internal List<T> Rows
        {
            get { return _Rows; }
            set
            {
                _Rows = value;
                // Replacing the list recomputes the total from scratch and renders every row again
                // with the current column widths.
                _ContentTotalHeight = (_Header != null) ? _Header.Height : 0;
                foreach (T row in _Rows)
                {
                    row.Render(ColumnCount, _ColumnWidths);
                    _ContentTotalHeight += row.Height;
                }
                // The old index is clamped into the new list, and the event fires even when the
                // index did not change.
                if (_Selected >= _Rows.Count) { _Selected = _Rows.Count - 1; }
                if (_Selected < 0 && _Rows.Count > 0) { _Selected = 0; }
                if (EventSelectionChanged != null) { EventSelectionChanged(this, _Selected); }
            }
        }

        internal int FirstVisibleRow
        {
            get
            {
                return 0;
            }
        }

        internal int SelectedIndex
        {
            get { return _Selected; }
            set
            {
                // fix bounds
                if (value < 0) { value = 0; }
                // On an empty list the two clamps leave -1: first 0, then 0 >= 0 gives Count - 1.
                if (value >= _Rows.Count) { value = _Rows.Count - 1; }
                // internal vv
                if (_Selected != value)
                {
                    _Selected = value;
                }
                // external vv
                if (EventSelectionChanged != null) { EventSelectionChanged(this, _Selected); }
            }
        }

        internal T SelectedRow
        {
            get { if (_Selected < 0 || _Selected >= _Rows.Count) { return null; } return _Rows[_Selected]; }
        }

        private int _CurrentOverIndex = -1;

        internal UiLegacyTable(int width, int height, int columnCount) : base()
        {
            this.Width = width;
            this.Height = height;
            ColumnCount = columnCount;
            _ColumnWidths = new int[ColumnCount];
            _Rows = new List<T>();
            // Called before any row or header exists, so the equal split always takes effect here.
            SetColumnWidths(null);
            _Header = null;

            int TOP_OFFSET = (Settings.IsHiResMode ? 13 : 10);
            // The scroll bar starts below the header strip (10 or 13 pixels) and keeps 1 pixel
            // clear of the right and bottom edges; it is created without a lock.
            _ScrollBarChild = this.ChildAdd(new ScrollBar(this,
                "Common/Textures/ui.png", "scrollbar" + (Settings.IsHiResMode ? "-hi" : string.Empty),
                false, 1, TOP_OFFSET, 1) { ScrollDelta = 8 });
            // Set after SetColumnWidths so that the table starts with no selection; the first
            // AddRow selects row 0.
            _Selected = -1;
            _ContentVisibleHeight = Height;
        }

        internal void SetColumnWidths(params int[] widths)
        {
            // Once rows or a header have been rendered, width changes are silently ignored,
            // because that text was laid out with the old widths.
            if (_Rows.Count > 0 || _Header != null) { return; }
            int w = Width - MARGIN * 2;
            if (widths == null)
            {
                // Example: Width 200 gives w 196; with 3 columns, base 65 and remainder 1, so the
                // widths are 66, 65, 65.
                int baseW = w / ColumnCount;
                int extraW = w - baseW * ColumnCount;
                _ColumnWidths[0] = baseW + extraW;
                for (int i = 1; i < ColumnCount; i++)
                {
                    _ColumnWidths[i] = baseW;
                }
            }
            else
            {
                // Widths are treated as relative weights, and the array needs at least ColumnCount
                // entries. Example: {1,1,1} with w 196 gives 65 each, and the rounding loss of 1
                // goes to column 0, making 66.
                int baseW = widths.Sum();
                for (int i = 0; i < ColumnCount; i++)
                {
                    _ColumnWidths[i] = (int)((float)w * ((float)widths[i]) / ((float)baseW));
                }
                _ColumnWidths[0] += (w - _ColumnWidths.Sum());
            }
        }

        internal void SetHeader(TableRow header)
        {
            // The old header's height is removed first, so replacing a header does not count it
            // twice.
            if (_Header != null) { _ContentTotalHeight -= _Header.Height; }
            if (header == null)
            {
                _Header = null;
                return;
            }
            _Header = header;
            _Header.Render(ColumnCount, _ColumnWidths);
            _ContentTotalHeight += _Header.Height;
        }

        internal void AddRow(T row)
        {
            _Rows.Add(row);
            row.Render(ColumnCount, _ColumnWidths);
            _ContentTotalHeight += row.Height;
            // Only the first row changes the selection; rows added later leave it where it is.
            if (_Rows.Count == 1)
            {
                _Selected = 0;
                if (EventSelectionChanged != null) { EventSelectionChanged(this, 0); }
            }
        }

        internal void ReplaceRow(T oldRow, T newRow)
        {
            int i = Rows.IndexOf(oldRow);
            // A missing old row means the new row is appended, which also runs AddRow's first-row
            // selection.
            if (i < 0)
            {
                // Row wasn't here anymore anyway
                AddRow(newRow);
                return;
            }
            _ContentTotalHeight -= _Rows[i].Height;
            // The selected index is not changed, so the selection now points at the replacement
            // row.
            Rows[i] = newRow;
            newRow.Render(ColumnCount, _ColumnWidths);
            _ContentTotalHeight += newRow.Height;
        }


        internal void RemoveRow(int index)
        {
            if (index < 0 || index >= RowCount) { return; }
            int selectedCache = _Selected;
            _ContentTotalHeight -= _Rows[index].Height;
            _Rows.RemoveAt(index);
            // fix selection
            SelectedIndex = selectedCache;
        }


        private int GetHeaderHeight()
        {
            if (_Header != null)
            {
                // The header's reserved strip includes one margin below the header text.
                return _Header.Height + MARGIN;
            }
            return 0;
        }

        protected override void MouseDown(int x, int y, MouseButton button)
        {
            int r = GetRowOver(x, y);
            if (r != -1)
            {
                SelectedIndex = r;
            }
        }

        protected override void MouseOver(int x, int y)
        {
            int r = GetRowOver(x, y);
            if (r != _CurrentOverIndex)
            {
                _CurrentOverIndex = r;
                // Fires only when the hovered row changes, not on every mouse move.
                if (EventOverRowChanged != null) { EventOverRowChanged(this, _CurrentOverIndex); }
            }
        }

        protected override void MouseOut(int x, int y)
        {
            // Leaving the control always clears the hover to -1, firing the event if a row was
            // hovered.
            int r = -1;
            if (r != _CurrentOverIndex)
            {
                _CurrentOverIndex = r;
                if (EventOverRowChanged != null) { EventOverRowChanged(this, _CurrentOverIndex); }
            }
        }

        private int GetRowOver(int x, int y)
        {
            // Clicks on the scroll bar's column hit no row.
            if (x >= _ScrollBarChild.X) { return -1; }
            // Converts to content coordinates. Example: header strip 14, scroll 20 and y 30 give
            // 36; with 15-pixel rows that leaves 21, then 6, so the click is on row 2.
            y += _ContentScrollY;
            int headerHeight = GetHeaderHeight();
            if (headerHeight > 0)
            {
                y -= headerHeight;
            }
            if (y < 0) { return -1; }

            for (int i = 0; i < _Rows.Count; i++)
            {
                int height = _Rows[i].Height;
                if (y < height) { return i; }
                y -= height;
            }
            return -1;
        }


        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            DrawAndCountVisibleRows(batch, position, true);
            base.Draw(batch, position, totalSeconds);
        }


        /// <summary>
        /// When doDraw is false the batch is never touched, which is why RowCountVisible can pass
        /// null.
        /// </summary>
        private int DrawAndCountVisibleRows(IUIDisplayBatch batch, Point position, bool doDraw)
        {
            int count = 0;

            if (doDraw) { DrawRectFilled(batch, new Rectangle(0, 0, Width, Height), Colors.WhiteOff); }

            int headerHeight = GetHeaderHeight();

            // Rows are laid out in the space below the header, less one pixel.
            int occupiedHeight = _ContentVisibleHeight - headerHeight - 1;
            int x = MARGIN + 0;
            // y is the row's top edge relative to the area below the header; it starts negative
            // when scrolled.
            int y = -_ContentScrollY;

            for (int i = 0; i < _Rows.Count; i++)
            {
                int height = _Rows[i].Height;

                // Row not visible yet
                if (y + height < 0)
                {
                    y += height;
                    continue;
                }

                // Row is past the visible area
                if (y + height > occupiedHeight)
                {
                    // A row that crosses the bottom keeps only the part that fits, and it still
                    // counts as visible.
                    height = occupiedHeight - y;
                }

                if (doDraw)
                {
                    // For a row partly above the top, the hidden part becomes a clip offset.
                    // Example: y -5 gives clip 4, and the row is drawn from 4 pixels into its
                    // text.
                    int row_clipY = (y < 0) ? (-(y + 1)) : 0;

                    // Draw the highlight for this row
                    if (i == SelectedIndex)
                    {
                        // The selection highlight takes precedence over the stripe on odd rows.
                        DrawRectFilled(batch, new Rectangle(0, headerHeight + y + row_clipY, Width, height - row_clipY), Colors.UiNeutralLightBlue);
                    }
                    else if ((i % 2) == 1)
                    {
                        DrawRectFilled(batch, new Rectangle(0, headerHeight + y + row_clipY, Width, height - row_clipY), Colors.GreyLightest);
                    }

                    // Draw the row's contents
                    _Rows[i].DrawRow(batch, _ColumnWidths, position.X + x, position.Y + headerHeight + y + 1, row_clipY, height, hue: Color.Black);
                }

                y += height;
                count++;

                // Stops as soon as the laid-out rows reach the bottom, so the rows after that are
                // neither drawn nor counted.
                if (y >= occupiedHeight) // also row is past the visible area ^^
                {
                    break;
                }
            }

            if (doDraw)
            {
                // Draw the header
                if (headerHeight > 0)
                {
                    // The header is drawn after the rows, so it paints over anything beneath its
                    // strip.
                    DrawRectFilled(batch, new Rectangle(0, 0, Width, headerHeight), Colors.GreyDark);
                    _Header.DrawRow(batch, _ColumnWidths, position.X + x, position.Y + MARGIN, 0, headerHeight, Color.White);
                    this.DrawLineHoriz(batch, new Point(0, headerHeight - 1), Width,
                        new Color(40 + 0, 40 + 0, 40 + 0));
                }

                // The outline is drawn last so it sits on top of the rows and the header.
                DrawRect(batch, new Rectangle(0, 0, Width, Height), Colors.EdgeBlack);
            }

            return count;
        }
    }

    internal class TableMetadata
    {
        /// <summary>
        /// A virtual hook that does nothing here; subclasses can override it.
        /// </summary>
        internal virtual void DoHue(ref Color? hue) { }
    }

    internal class TableRow
    {
        internal int Height;
        internal string[] Cells;
        /// <summary>
        /// Filled only by Render; until then DrawRow draws nothing.
        /// </summary>
        private RenderedText[] _Rendered;

        internal TableRow(params string[] cells)
        {
            Cells = cells;
        }

        /// <summary>
        /// Each cell starts where the previous column ends, advancing by columnWidths, so the array
        /// must have at least as many entries as rendered cells.
        /// </summary>
        internal void DrawRow(IUIDisplayBatch batch, int[] columnWidths, int x, int y, int clipY, int allowedHeight, Color? hue = null)
        {
            if (Cells == null) { return; }
            if (_Rendered == null) { return; }
            if (_Rendered.Length == 0) { return; }

            // Subclasses can override DoHue to recolor the whole row before any cell is drawn.
            DoHue(ref hue);

            for (int i = 0; i < _Rendered.Count(); i++)
            {

                if (_Rendered[i] != null)
                {
                    // clipY is passed as a source offset, and a cell taller than allowedHeight is
                    // drawn only to that height.
                    if (_Rendered[i].Height > allowedHeight)
                    {
                        _Rendered[i].Draw(batch, new Rectangle(x, y + clipY, _Rendered[i].Width, allowedHeight), 0, clipY, hue);
                    }
                    else
                    {
                        _Rendered[i].Draw(batch, new Rectangle(x, y + clipY, _Rendered[i].Width, _Rendered[i].Height), 0, clipY, hue);
                    }
                }
                x += columnWidths[i];
            }
        }

        internal void Render(int columnCount, int[] columnWidths)
        {
            int height = 0;

            // Cells beyond columnCount are dropped; if there are fewer cells than columns, the
            // missing columns stay empty.
            RenderedText[] rendered =
                (Cells.Length > columnCount) ?
                new RenderedText[columnCount] :
                new RenderedText[Cells.Length];
            for (int i = 0; i < rendered.Length; i++)
            {
                string cell = Cells[i];
                // A blank cell leaves a null slot, which DrawRow skips while still advancing x by
                // that column's width.
                if (cell == null || string.IsNullOrWhiteSpace(cell))
                {
                    rendered[i] = null;
                    continue;
                }

                rendered[i] = new RenderedText(cell, columnWidths[i], false, false);

                if (height < rendered[i].Height) { height = rendered[i].Height; }
            }
            _Rendered = rendered;
            // The row height is that of its tallest cell, and 0 when every cell is blank.
            Height = height;
        }

        protected virtual void DoHue(ref Color? hue) { }

        private int GetRowHeight(RenderedText[] rendered)
        {
            if (rendered == null || rendered.Length == 0) { return 0; }

            int height = 0;

            for (int i = 0; i < rendered.Length; i++)
            {
                if (height < rendered[i].Height) { height = rendered[i].Height; }
            }

            return height;
        }
    }
}
