/*
 * A context menu shown as a tooltip that stays until a choice or a click elsewhere: the menu's
 * title, then one line per item (a rule for a separator; a disabled item is greyed and cannot be
 * chosen). Choosing an item closes the menu and hands the choice to the handler given to Show;
 * without one, the menu came from the server, and the choice goes back to it
 * (CmsgContextMenuClick with the menu's identifier, its serial and the item's index).
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Auxiliary;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Packets;

namespace BELRIRA.Legacy.Client.UI.Windows
{
	internal class UiWindowToolTipContextMenu : UiWindowToolTip
	{
		private readonly ContextMenu _Menu;
		private readonly ContextMenuClickHandler _OnClick;
		private bool _ItemsAdded;

		internal static AControl Show(ContextMenu menu, int xRight, int xLeftAlternate, int y, ContextMenuClickHandler onClick = null)
		{
			if (menu == null)
				return null;

			return CoreBusServices.Get<UserInterface>().ChildAdd(xRight, y, new UiWindowToolTipContextMenu(menu, xLeftAlternate, y, onClick));
		}

		private UiWindowToolTipContextMenu(ContextMenu menu, int xLeftAlternate, int yBtmAlternate, ContextMenuClickHandler onClick)
			: base(xLeftAlternate, yBtmAlternate, true)
		{
			_Menu = menu;
			_OnClick = onClick;
			Caption = menu.Title;
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			if (_ItemsAdded || IsDisposed) return;
			_ItemsAdded = true;

			int y = (ChildLast?.Bottom ?? 0) + 2;
			foreach (ContextMenuItem item in _Menu.Items)
			{
				if (item.IsSeparator)
				{
					ChildAdd(4, y + 2, new LineHoriz(Colors.GreyMedium, 120));
					y += 5;
					continue;
				}

				var line = ChildAdd(4, y, new LabelClickable(120, 10, Html.Build(item.IsEnabled ? Html.SpanDefaultFff : Html.SpanDefault666, item.Name), false, c => Choose(item)));
				line.IsEnabled = item.IsEnabled;
				y = line.Bottom + 1;
			}
		}

		private void Choose(ContextMenuItem item)
		{
			Dispose();
			if (_OnClick != null)
				_OnClick(this, _Menu.MenuIdentifier, _Menu.Serial, item.Index);
			else
				CoreBusServices.Get<ClientPacketHandlers>()?.Send(new CmsgContextMenuClick(_Menu.MenuIdentifier, _Menu.Serial, item.Index));
		}
	}
}
