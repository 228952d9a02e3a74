/*
 * Keeps an ordered list of keyed text entries and draws them top to bottom in a clipped,
 * scrollable area. _InternalScrollMaxValue tracks the summed height of all entries, and every add,
 * replace, remove or clear updates it, so ScrollMax is that total minus the visible height. Adding
 * or removing while the view is scrolled to the bottom re-pins it to the new bottom. Changes to
 * the list and drawing share one lock. Icons are kept in a separate dictionary keyed by entry key
 * and drawn to the left of their entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI.Interfaces;

namespace BELRIRA.Core.UI.Text
{
    /// <summary>
    /// <see cref="AControl"/> class that represents a list of text.
    /// This control supports scrolling.
    /// </summary>
    class RenderedTextList : AControl, IScrollable
    {
        internal bool DrawTextShadow;

        /// <summary>
        /// The constructor writes _MaxItemCount directly, so its argument is not clamped to the
        /// 10–200 range the property enforces.
        /// </summary>
        internal RenderedTextList(int width, int height, int maxItemCount = kDefaultMaxItemCount)
        {
            Width = width;
            Height = height;

            _ScrollHeight = Height;
            _MaxItemCount = maxItemCount;
        }

        /// <summary>
        /// Called before each item is drawn; area is passed by reference so a handler can move or
        /// resize the item's drawing rectangle.
        /// </summary>
        internal delegate void BeforeDrawItemHandler(RenderedTextKeyed item, IUIDisplayBatch batch, ref Rectangle area, int yScroll);
        internal BeforeDrawItemHandler OnBeforeDrawItem;

        internal int MaxItemCount
        {
            get => _MaxItemCount;
            set
            {
                if (value < kMinimumItemCount)
                {
                    value = kMinimumItemCount;
                }
                if (value > kMaximumItemCount)
                {
                    value = kMaximumItemCount;
                }
                _MaxItemCount = value;
            }
        }
        internal int ScrollItemIndex
        {
            get => _ScrollItemIndex;
            set
            {
                // On an empty list Count - 1 is -1, which the next check raises to 0.
                if (value >= _Items.Count)
                {
                    value = _Items.Count - 1;
                }
                if (value < 0)
                {
                    value = 0;
                }

                _ScrollItemIndex = value;
            }
        }

        public int ScrollValue
        {
            get => _ScrollValue;
            set
            {
                // The upper clamp runs first, so when content is shorter than the view and
                // ScrollMax is negative, the value ends at 0.
                if (value > ScrollMax)
                {
                    value = ScrollMax;
                }
                if (value < 0)
                {
                    value = 0;
                }

                _ScrollValue = value;
            }
        }
        public int VisibleHeight => Height;
        public bool ScrollIsAtMax => ScrollMax > 0 && _ScrollValue >= ScrollMax;
        public int ScrollMax => _InternalScrollMaxValue - _ScrollHeight;

        /// <summary>
        /// Gets or sets the height of the <see cref="RenderedTextList"/> control.
        /// This affects the scrolling bar.
        /// </summary>
        public override int Height
        {
            get => base.Height;
            set
            {
                base.Height = value;
                _ScrollHeight = value;
            }
        }

        const int kDefaultMaxItemCount = 18;
        const int kMinimumItemCount = 10;
        const int kMaximumItemCount = 200;

        readonly object _ItemsLock = new object();

        int _MaxItemCount = kDefaultMaxItemCount;
        int _ScrollItemIndex = 0;
        int _ScrollValue = 0;
        int _InternalScrollMaxValue = 0;
        int _ScrollHeight = 0;

        readonly List<RenderedTextKeyed> _Items = new List<RenderedTextKeyed>();
        readonly Dictionary<int, RenderedTextListIcon> _Icons = new Dictionary<int, RenderedTextListIcon>();

        internal string[] SaveItems()
        {
            lock (_ItemsLock)
            {
                // Copies the raw Text of each entry in order, without the markup stripping that
                // GetAllEntries applies by default.
                var strs = new string[_Items.Count];
                for (int i = 0; i < _Items.Count; i++)
                {
                    strs[i] = _Items[i].Text;
                }

                return strs;
            }
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            base.Draw(batch, position, totalSeconds);

            var pos = new Point(position.X, position.Y);
            // yOffset is the top of the current item in content coordinates, and yMax is the
            // bottom of the view in the same coordinates; pos.Y tracks the screen position for the
            // next item.
            int yOffset = 0;
            var yMax = _ScrollValue + _ScrollHeight;

            lock (_ItemsLock)
            {
                for (int i = 0; i < _Items.Count; i++)
                {
                    if ((yOffset + _Items[i].Height) <= _ScrollValue)
                    {
                        // The item is completely outside the viewable area. Skip!
                        yOffset += _Items[i].Height;
                        continue;
                    }

                    if ((yOffset - _ScrollValue) < 0)
                    {
                        // The item is partially scrolled up (out of the viewable area).
                        int txtScroll = yOffset - _ScrollValue;

                        int availableHeight = yMax - yOffset;
                        if (availableHeight > _Items[i].Height) availableHeight = _Items[i].Height;

                        DrawItem(_Items[i], batch, new Rectangle(pos.X, position.Y, _Items[i].Width, availableHeight + txtScroll), -txtScroll);
                        pos.Y += _Items[i].Height + txtScroll;
                        yOffset += _Items[i].Height;
                    }
                    else
                    {
                        // The item have a part or its entirety inside the viewable area.
                        if ((yOffset + _Items[i].Height) < yMax)
                        {
                            DrawItem(_Items[i], batch, new Rectangle(pos.X, pos.Y, _Items[i].Width, _Items[i].Height), 0);
                            pos.Y += _Items[i].Height;
                            yOffset += _Items[i].Height;
                        }
                        else
                        {
                            // The item crosses the bottom edge, so only yCutOff pixels are shown,
                            // aligned to the bottom of the view; for example, yMax 130 and offset
                            // 110 give a 20-pixel area starting 80 below the top. Nothing further
                            // down can be visible, hence the return.
                            int yCutOff = yMax - yOffset;
                            DrawItem(_Items[i], batch, new Rectangle(pos.X, position.Y + _ScrollHeight - yCutOff, _Items[i].Width, yCutOff), 0);
                            return;
                        }
                    }
                }
            }
        }

        void DrawItem(RenderedTextKeyed item, IUIDisplayBatch batch, Rectangle area, int yScroll)
        {
            int iconOffset = 0;
            OnBeforeDrawItem?.Invoke(item, batch, ref area, yScroll);

            // Icons are matched by entry key; when one is present, it is drawn at the area's top
            // left and the text is pushed right by the icon's width plus one pixel.
            if (_Icons.TryGetValue(item?.Key ?? default, out RenderedTextListIcon icon))
            {
                icon.Draw(batch, new Point(area.X, area.Y));

                iconOffset += icon.Size.X + 1;
                area.X += iconOffset;
                area.Width -= iconOffset;
            }

            if (DrawTextShadow)
            {
                /* draw shadow first */
                item.Draw(batch,
                          new Rectangle(area.X - 1, area.Y + 1, area.Width, area.Height),
                          0, yScroll, HueShadow);
            }

            item.Draw(batch, area, 0, yScroll);
        }

        internal int AddEntry(string text, out int removedHeight, int? key = null)
        {
            lock (_ItemsLock)
            {
                removedHeight = 0;

                // Pin is decided before the list changes: it is true when the view is at or past
                // the bottom and there is content, so new lines keep the view at the bottom.
                bool pin = _ScrollValue >= (_InternalScrollMaxValue - Height)
                        && _InternalScrollMaxValue > 0;

                var it = new RenderedTextKeyed(text, Width, false, key);
                // A key that matches an existing entry replaces that entry in place, keeping its
                // position; removedHeight then reports the old entry's height.
                var itIndex = key.HasValue ? _Items.FindIndex(d => d.Key == key.Value) : -1;
                if (itIndex != -1)
                {
                    removedHeight += _Items[itIndex].Height;
                    _InternalScrollMaxValue -= _Items[itIndex].Height;
                    _Items.RemoveAt(itIndex);

                    _Items.Insert(itIndex, it);
                    _InternalScrollMaxValue += _Items[itIndex].Height;
                }
                else
                {
                    // Trimming runs before the add and stops at MaxItemCount, so after the add the
                    // list holds up to MaxItemCount + 1 entries; removedHeight sums the heights of
                    // the dropped oldest entries.
                    while (_Items.Count > MaxItemCount)
                    {
                        removedHeight += _Items[0].Height;
                        _InternalScrollMaxValue -= _Items[0].Height;
                        _Items.RemoveAt(0);
                    }

                    _Items.Add(it);
                    _InternalScrollMaxValue += _Items[_Items.Count - 1].Height;
                }

                if (pin) ScrollValue = _InternalScrollMaxValue - Height;

                return it.Key;
            }
        }

        internal void ClearEntries()
        {
            lock (_ItemsLock)
            {
                while (_Items.Count > 0)
                {
                    _InternalScrollMaxValue -= _Items[0].Height;
                    _Items.RemoveAt(0);
                }
                _ScrollValue = 0;
                _Icons.Clear();
            }
        }

        internal void RemoveEntry(int key)
        {
            lock (_ItemsLock)
            {
                bool pin = _ScrollValue >= (_InternalScrollMaxValue - Height)
                        && _InternalScrollMaxValue > 0;

                var itIndex = _Items.FindIndex(d => d.Key == key);
                if (itIndex != -1)
                {
                    _InternalScrollMaxValue -= _Items[itIndex].Height;
                    _Items.RemoveAt(itIndex);
                }
                if (pin) ScrollValue = _InternalScrollMaxValue - Height;

                // Passing a null icon removes any icon stored for this key.
                AddIcon(key, null);
            }
        }

        internal void AddIcon(int key, RenderedTextListIcon icon)
        {
            if (icon == null)
            {
                _Icons.Remove(key);
            }
            else
            {
                _Icons[key] = icon;
            }
        }

        internal int[] GetAllKeys()
        {
            lock (_ItemsLock)
            {
                return _Items.Select(d => d.Key).ToArray();
            }
        }

        internal RenderedText GetEntry(int key)
        {
            lock (_ItemsLock)
            {
                // Returns null when no entry has the key; if several entries share the key, the
                // first in list order wins.
                return _Items.Where(d => d.Key == key).FirstOrDefault();
            }
        }

        internal IEnumerable<string> GetAllEntries(bool stripHtml = true)
        {
            // Because this is an iterator, the lock is taken when enumeration begins and held
            // until it ends or the enumerator is disposed, so the caller's loop body runs under
            // the lock.
            lock (_ItemsLock)
            {
                foreach (var item in _Items)
                {
                    // Empty or null text yields an empty string instead of being passed to the
                    // markup stripper.
                    if (string.IsNullOrEmpty(item.Text))
                        yield return string.Empty;
                    else if (stripHtml)
                        yield return item.Text.StripHTML();
                    else
                        yield return item.Text;
                }
            }
        }
    }
}
