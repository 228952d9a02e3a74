/*
 * Draws a screen-wide menu bar of TopMenuElement entries and opens a WindowMenuOpen dropdown
 * listing an entry's children when it is clicked. Entries form a tree through their Children
 * lists, and TopMenuDivider is a disabled 3-pixel entry that draws a line. Each element's Area is
 * assigned while it is drawn, by the bar or by a dropdown, and the mouse handlers then hit-test
 * against that stored rectangle. The bar tracks its open dropdowns and the entry that opened them,
 * so hovering another entry swaps dropdowns and moving off both the bar and its dropdowns closes
 * them. Disposing an element only sets a flag, and the owning list drops it on its next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Display;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Text;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.UI.Controls
{
	/// <summary>A horizontal bar spanning the width of the screen where element groups can be organized and associated with a dropdown sub-menu.</summary>
	/// <remarks>
	/// The TopMenu control is a horizontal bar, spanning the width of the screen, where element groups can be organized and associated with a dropdown sub-menu. These sub-menus can also have groups of elements which are then associated with more sub-menus. The width of the Top Menu follows its parent or, without one, your current display resolution.
	/// 
	/// TopMenu classes have 3 sub-class parts. There are the TopMenu class, the TopMenuElement class and the TopMenuDivider class. TopMenu is the root class (like a UIWindow), which will automatically be initialized to the width of your display resolution. The TopMenu class can contain a number of TopMenuElement classes in its Children member.
	/// The TopMenuElement class can also have a number of TopMenuElement classes in its Children member down to an unlimited number of levels. TopMenuDivider can optionally be used to add a visual divider between collections of elements in the entire submenu hierarchy.
	/// 
	/// All elements have a Caption, OnClick and IsEnabled members for the button label, the clicked action and whether a menu element is enabled, respectively.
	/// </remarks>
	class TopMenu : AControl
	{
		/// <summary>
		/// Height of the bar and the default Height of every element; dropdown rows stack these
		/// heights.
		/// </summary>
		internal const int MenuHeight = 16;

		/// <summary>
		/// Dropdown windows opened by OpenChildWindow; MouseOver and OnOpenChildDisposed dispose
		/// and clear them.
		/// </summary>
		readonly List<WindowMenuOpen> _OpenMenuElements;
		readonly List<TopMenuElement> _MenuElements;
		/// <summary>
		/// Entry whose dropdown was opened last. While it is non-null, hovering a different
		/// top-level entry replaces the open dropdowns.
		/// </summary>
		TopMenuElement _ClickedMenuElement;
		Point _MouseOverPosition;
		/// <summary>
		/// Span tag pushed to every added element through SetHtmlTag and used when building caption
		/// text.
		/// </summary>
		readonly string _HtmlTag;

		/// <summary>
		/// With no parent the bar takes the X of the current internal resolution.
		/// </summary>
		public override int Width => Parent != null ? Parent.Width : ResolutionInternal.Current.X;
		public override int Height => MenuHeight;
		internal override bool HandlesMouseInput => true;

		internal List<TopMenuElement> Children => _MenuElements;
		internal TopMenuElement this[string caption] => GetChild(caption);


		/// <summary>
		/// A null spantag falls back to Html.SpanDefaultFff.
		/// </summary>
		internal TopMenu(string spantag = null, params TopMenuElement[] children)
		{
			_HtmlTag = spantag ?? Html.SpanDefaultFff;
			_MenuElements = new List<TopMenuElement>();
			_OpenMenuElements = new List<WindowMenuOpen>();

			// Each dropdown copies this ID in its constructor, so the bar and its dropdowns share
			// one handoff ID.
			MouseOverHandoffID = Randoms.Next(int.MaxValue);

			AddMenuElements(children);
		}

		/// <summary>
		/// Depth-first walk that sets Hue on every node of the tree; a null Children list ends a
		/// branch.
		/// </summary>
		void RecusiveSetColor(IEnumerable<TopMenuElement> children, Color hue)
		{
			if (children == null)
				return;
			foreach (var child in children)
			{
				child.Hue = hue;
				RecusiveSetColor(child.Children, hue);
			}
		}

		internal override void Initialize()
		{
			base.Initialize();
			// Position is reset to the top-left corner after base initialization.
			Position = Point.Zero;
		}

		/// <summary>
		/// Searches only the top-level entries and returns the first exact caption match, or null.
		/// </summary>
		internal TopMenuElement GetChild(string caption)
		{
			foreach (var child in Children)
				if (child.Caption == caption)
					return child;
			return null;
		}

		internal void ClearMenuElements()
		{
			// Closes the open dropdowns first. OnOpenChildDisposed does not read its argument, so
			// null is accepted.
			OnOpenChildDisposed(null);

			foreach (var element in _MenuElements)
				element.Dispose();
			_MenuElements.Clear();
		}

		/// <summary>
		/// Each new entry gets the bar's tag, and SetHtmlTag passes it on to descendants. The whole
		/// tree, including entries added earlier, is then recolored to Colors.UiWindowFont, which
		/// overwrites any Hue set before the call.
		/// </summary>
		internal void AddMenuElements(params TopMenuElement[] children)
		{
			foreach (var child in children)
			{
				child.SetHtmlTag(_HtmlTag);
				_MenuElements.Add(child);
			}
			RecusiveSetColor(_MenuElements, Colors.UiWindowFont);
		}

		/// <summary>
		/// Hit-tests against the Area from the last Draw and skips hidden or disabled entries.
		/// OnClick takes precedence: an entry with both an action and children only runs the
		/// action.
		/// </summary>
		protected override void MouseDown(int x, int y, MouseButton button)
		{
			foreach (var e in _MenuElements)
				if (e.IsVisible && e.Area.Contains(x, y) && e.IsEnabled)
				{
					if (e.OnClick != null)
						e.OnClick();
					else if (e.Children != null)
						OpenChildWindow(e);
				}
		}

		/// <summary>
		/// Without a position the dropdown goes under the caption at Area.Bottom - 1, one pixel
		/// over the bar's bottom line. For example, Area (2,0,40,16) puts it at (2,15). The window
		/// is added to UserInterface, not to the bar.
		/// </summary>
		internal void OpenChildWindow(TopMenuElement e, Point? position = null)
		{
			_ClickedMenuElement = e;
			var window = new WindowMenuOpen(this, e);
			UserInterface.ChildAdd(position?.X ?? e.Area.X, position?.Y ?? e.Area.Bottom - 1, window);
			_OpenMenuElements.Add(window);
		}

		protected override void MouseOver(int x, int y)
		{
			_MouseOverPosition = new Point(x, y);

			var onAny = false;
			foreach (var e in _MenuElements)
				if (e.IsEnabled && e.IsVisible && e.Area.Contains(x, y))
				{
					onAny = true;
					// Swapping happens only while a dropdown is open or the left button is held.
					// All dropdowns close, and the hovered entry opens its own if it has children.
					if (_ClickedMenuElement != null && e != _ClickedMenuElement)
						if (_OpenMenuElements.Count > 0 || IsMouseDown(MouseButton.Left))
						{
							foreach (var window in _OpenMenuElements)
								window.Dispose();
							_OpenMenuElements.Clear();
							_ClickedMenuElement = null;
							if (e.Children != null)
								OpenChildWindow(e);
						}
				}
			// The pointer is on no entry. The dropdowns stay open if it is inside the screen
			// rectangle of one of them; if it is inside none, all of them are disposed and the
			// tracking is reset.
			if (!onAny && _ClickedMenuElement != null)
			{
				// see if we are over any of the submenus
				foreach (var menu in _OpenMenuElements)
				{
					if (new Rectangle(menu.ScreenX, menu.ScreenY, menu.Width, menu.Height).Contains(_MouseOverPosition))
						return;
					menu.Dispose();
				}
				_OpenMenuElements.Clear();
				_ClickedMenuElement = null;
			}
		}

		/// <summary>
		/// Removes elements flagged by Dispose. The index steps back after RemoveAt so the next
		/// element is not skipped, and each survivor purges its own subtree the same way.
		/// </summary>
		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			// check if expired/removed elements to clean out
			if (_MenuElements != null)
				lock (_MenuElements)
					for (var i = 0; i < _MenuElements.Count; i++)
					{
						var he = _MenuElements[i];
						if (he.IsDisposed)
							_MenuElements.RemoveAt(i--);
						else
							he.Update(totalSeconds, frameSeconds);
					}
		}

		/// <summary>
		/// Lays out the visible entries left to right from x=2, each Area as wide as its caption
		/// plus 6. For example, captions 30 and 24 wide give Areas at x=2 (width 36) and x=38
		/// (width 30).
		/// </summary>
		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			DrawRectFilled(batch, new Rectangle(0, 0, Width, Height), Colors.UiWindowForeground);
			DrawLineHoriz(batch, new Point(0, Height - 1), Width, Colors.UiWindowEdge);

			if (_MenuElements != null)
			{
				var curX = 2;
				foreach (var e in _MenuElements)
				{
					if (!e.IsVisible)
						continue;

					e.Area = new Rectangle(curX, 0, e.CaptionRendered.Width + 6, MenuHeight);

					var onCaption = IsMouseOver && e.Area.Contains(_MouseOverPosition);
					var click = IsMouseDown(MouseButton.Left);
					// While the left button is held the highlight fills the whole Area. Otherwise
					// it stops one pixel short, so the bar's bottom edge line stays visible.
					if (onCaption && e.IsEnabled)
						if (click)
							DrawRectFilled(batch, e.Area, Colors.UiWindowFocus);
						else
							DrawRectFilled(batch, new Rectangle(e.Area.X, e.Area.Y, e.Area.Width, e.Area.Height - 1), Colors.UiWindowFocus);

					// The hue of a disabled caption is passed through MultiplyHue(.5f).
					var hue = e.IsEnabled ? e.Hue : e.Hue.MultiplyHue(.5f);
					e.CaptionRendered.Draw(batch, new Point(curX + 3, MathUtility.RoundIntUp(e.Area.Height - e.CaptionRendered.Height, 2)), hue);

					curX += e.Area.Width;
				}
			}

			base.Draw(batch, position, totalSeconds);
		}

		/// <summary>
		/// Disposes every open dropdown, whichever one called, and the argument is not read.
		/// </summary>
		internal void OnOpenChildDisposed(WindowMenuOpen child)
		{
			foreach (var element in _OpenMenuElements)
				element.Dispose();
			_OpenMenuElements.Clear();
		}
	}

	/// <summary>
	/// Disabled entry 3 pixels tall with an empty caption. It draws a 1-pixel line at Height / 2 (1
	/// here), Area.Width - 6 wide.
	/// </summary>
	class TopMenuDivider : TopMenuElement
	{
		internal override bool IsEnabled => false;
		internal override int Height => 3;

		internal TopMenuDivider() : base(string.Empty, false)
		{
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, Color hue) =>
			batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(position.X, position.Y + Height / 2, 0), new Vector2(Area.Width - 6, 1), null, hue);
	}

	/// <summary>
	/// Node of the menu tree with a lazily rendered caption. Children is null when the entry has
	/// none.
	/// </summary>
	class TopMenuElement
	{
		string _Caption;
		/// <summary>
		/// Written by whichever control draws the element, the bar or a dropdown, and then read for
		/// hit-testing.
		/// </summary>
		internal Rectangle Area;
		internal bool IsVisible;
		/// <summary>
		/// Set when the caption or the tag changes, so CaptionRendered rebuilds on its next read.
		/// </summary>
		bool _MustRender;
		List<TopMenuElement> _MenuElements;
		Action _Action;
		RenderedText _Rendered;

		internal List<TopMenuElement> Children => _MenuElements;
		internal TopMenuElement this[string caption] => GetChild(caption);

		internal virtual bool IsEnabled { get; set; }
		internal virtual int Height { get; set; } = TopMenu.MenuHeight;
		/// <summary>
		/// False for both a null and an empty list. TopMenu.MouseDown tests Children != null
		/// instead.
		/// </summary>
		internal bool HasChildren => _MenuElements != null && _MenuElements.Count > 0;
		internal string Caption
		{
			get => _Caption;
			set
			{
				_Caption = value;
				_MustRender = true;
			}
		}

		internal RenderedText CaptionRendered
		{
			get
			{
				// Rebuilt only when missing or marked. A null or empty caption becomes an empty
				// string without the tag.
				if (_Rendered == null || _MustRender)
				{
					_Rendered = new RenderedText(string.IsNullOrEmpty(_Caption) ? string.Empty : Html.Build(_HtmlTag, _Caption));
					_MustRender = false;
				}

				return _Rendered;
			}
		}
		internal Action OnClick => _Action;
		internal bool IsDisposed { get; private set; }

		internal Color Hue = AControl.HueDefaultFontColor;

		string _HtmlTag = Html.SpanDefaultFff;


		/// <summary>
		/// Keeps the caller's list itself, and AddChild and Update later change that same list.
		/// </summary>
		internal TopMenuElement(string label, bool enabled = true, bool visible = true, Action action = null, List<TopMenuElement> children = null)
		{
			Caption = label;
			IsEnabled = enabled;
			IsVisible = visible;
			_Action = action;
			_MenuElements = children;
		}

		/// <summary>
		/// Copies the array into a new list. An empty or absent array leaves Children null.
		/// </summary>
		internal TopMenuElement(string label, bool enabled = true, bool visible = true, Action action = null, params TopMenuElement[] children)
		{
			Caption = label;
			IsEnabled = enabled;
			IsVisible = visible;
			_Action = action;
			_MenuElements = children == null || children.Length == 0 ? null : children.ToList();
		}

		/// <summary>
		/// Only sets the flag; the parent's Update removes the element.
		/// </summary>
		internal void Dispose()
		{
			IsDisposed = true;
		}

		internal void Update(double totalSeconds, double frameSeconds)
		{
			// check if expired/removed elements to clean out
			if (_MenuElements != null)
				lock (_MenuElements)
					for (var c = 0; c < _MenuElements.Count; c++)
					{
						var he = _MenuElements[c];
						if (he.IsDisposed)
							_MenuElements.RemoveAt(c--);
						else
							he.Update(totalSeconds, frameSeconds);
					}
		}

		/// <summary>
		/// Returns null when there are no children; otherwise the first exact caption match.
		/// </summary>
		internal TopMenuElement GetChild(string caption)
		{
			if (Children == null)
				return null;
			foreach (var child in Children)
				if (child.Caption == caption)
					return child;
			return null;
		}

		/// <summary>
		/// Returns early when the tag is unchanged, and then descendants are not visited.
		/// </summary>
		internal void SetHtmlTag(string htmlTag)
		{
			if (_HtmlTag == htmlTag)
				return;
			_HtmlTag = htmlTag;
			_MustRender = true;
			if (_MenuElements != null)
				foreach (var child in _MenuElements)
					child.SetHtmlTag(_HtmlTag);
		}

		/// <summary>
		/// Draws the caption at position, shifted down by RoundIntUp of the spare Area height and
		/// 2; TopMenuDivider overrides this.
		/// </summary>
		internal virtual void Draw(IUIDisplayBatch batch, Point position, Color hue) =>
			CaptionRendered.Draw(batch, new Point(position.X, position.Y + MathUtility.RoundIntUp(Area.Height - CaptionRendered.Height, 2)), hue);

		/// <summary>
		/// Clears the click action, so from then on the entry opens a submenu. Returns this for
		/// chaining.
		/// </summary>
		internal TopMenuElement AddChild(TopMenuElement element)
		{
			_Action = null;
			if (_MenuElements == null)
				_MenuElements = new List<TopMenuElement>();
			_MenuElements.Add(element);
			return this;
		}

		public override string ToString() => _Caption + ": " + string.Join(",", (_MenuElements ?? new List<TopMenuElement>()).Select(d => d.Caption));
	}

	/// <summary>
	/// Dropdown window that lists one element's children, sized to fit them.
	/// </summary>
	class WindowMenuOpen : AControl
	{
		readonly TopMenu _Menu;
		readonly TopMenuElement _Element;
		Point _MouseOverPosition;

		internal override bool HandlesMouseInput => true;

		protected override void MouseOver(int x, int y)
		{
			_MouseOverPosition = new Point(x, y);
		}

		/// <summary>
		/// Leaving the window closes all of the bar's dropdowns, this one included. The IsDisposed
		/// check avoids doing it twice.
		/// </summary>
		protected override void MouseOut(int x, int y)
		{
			if (!IsDisposed)
			{
				_Menu.OnOpenChildDisposed(this);
				Dispose();
			}
		}

		public WindowMenuOpen(TopMenu menu, TopMenuElement element)
		{
			_Menu = menu;
			_Element = element;

			// Height is 1 plus every child's Height, hidden ones included, and width is the widest
			// caption plus 8. For example, heights 16, 3 and 16 give 36, and captions 50 and 70
			// wide give a width of 78.
			var maxSubMenuWidth = 0;
			var submenuHeight = 1;
			foreach (var child in element?.Children)
			{
				submenuHeight += child.Height;
				maxSubMenuWidth = child.CaptionRendered.Width + 8 > maxSubMenuWidth ? child.CaptionRendered.Width + 8 : maxSubMenuWidth;
			}

			Width = maxSubMenuWidth;
			Height = submenuHeight;
			// Drawn in a layer above the default UI layer.
			Layer = UILayer.OverOverDefault;

			MouseOverHandoffID = menu.MouseOverHandoffID;
		}

		/// <summary>
		/// Runs the child's action and closes every dropdown through MouseOut. The submenu opens
		/// after that, at this window's right edge and the row's Y.
		/// </summary>
		protected override void MouseClick(int x, int y, MouseButton button)
		{
			foreach (var child in _Element.Children)
				if (child.IsEnabled && child.IsVisible && child.Area.Contains(x, y))
				{
					if (child.OnClick != null)
						child.OnClick();
					MouseOut(x, y);
					// An entry with entries of its own opens them beside it.
					if (child.HasChildren)
						_Menu.OpenChildWindow(child, new Point(ScreenX + Width, ScreenY + child.Area.Y));
				}
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			// Background and border are drawn Height + 1 tall.
			DrawRectFilled(batch, new Rectangle(0, 0, Width, Height + 1), Colors.UiWindowForeground);
			DrawRect(batch, new Rectangle(0, 0, Width, Height + 1), Colors.UiWindowEdge);

			// Rows stack from y=1, and each Area spans the width inside the 1-pixel borders.
			var curY = 1;
			for (var i = 0; i < _Element.Children.Count; i++)
			{
				var e = _Element.Children[i];
				if (!e.IsVisible)
					continue;

				e.Area = new Rectangle(1, curY, Width - 2, e.Height);

				var onCaption = IsMouseOver && e.IsEnabled && e.Area.Contains(_MouseOverPosition);
				var click = IsMouseDown(MouseButton.Left);
				if (onCaption)
					if (click)
						DrawRectFilled(batch, e.Area, Colors.UiWindowFocus);
					else
						DrawRectFilled(batch, e.Area, Colors.UiWindowFocus);

				// The hue of a disabled row goes through ScreenHue(.5f), not MultiplyHue as on the
				// bar.
				var hue = e.IsEnabled ? e.Hue : e.Hue.ScreenHue(.5f);
				// Area stays in local coordinates for hit-testing, while drawing uses screen
				// coordinates plus a 3-pixel indent.
				e.Draw(batch, new Point(ScreenX + e.Area.X + 3, ScreenY + curY), hue);

				curY += e.Area.Height;
			}
			base.Draw(batch, position, totalSeconds);
		}
	}
}
