/*
 * One tab over a chat list (UiListText): it shows its tab's name, and a click selects it. The
 * list keeps one tab selected; selecting a tab makes the list show that tab's message types.
 * TabHeight is the strip the tabs take above the list.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Chat;

namespace BELRIRA.Legacy.Client.UI.Social
{
	internal class UiListTextTab : AControl
	{
		private readonly UiListText _List;
		private readonly Color _HueEdge;
		private readonly RenderedText _Caption;
		private bool _Selected;

		internal static int TabHeight => Settings.IsHiResMode ? 12 : 10;

		internal ChatTabDef Definition { get; }
		internal bool OptionMarkMessagesAsTavern { get; set; }
		internal bool OptionFilterTavernMessages { get; set; }

		internal override bool HandlesMouseInput => true;

		internal UiListTextTab(UiListText list, ChatTabDef tab, Color hueEdge)
		{
			_List = list;
			_HueEdge = hueEdge;
			Definition = tab;
			_Caption = new RenderedText(Html.Build(Html.SpanSmall111, tab.Name < 0 ? tab.NameAPI : AutoLocalizeNumbers.Localize(tab.Name)), 200, true);
			Size = new Point(_Caption.Width + 8, TabHeight);
		}

		/// <summary>
		/// Selecting the tab tells the list, which shows the tab's messages.
		/// </summary>
		internal bool Selected
		{
			get => _Selected;
			set
			{
				if (_Selected == value) return;
				_Selected = value;
				if (value)
					_List.OnTabSelected(this);
			}
		}

		protected override void MouseClick(int x, int y, MouseButton button)
		{
			if (button == MouseButton.Left)
				_List.SelectTabByNameApi(Definition.NameAPI);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			var area = new Rectangle(0, 0, Width, Height);
			DrawRectFilled(batch, area, Selected ? _List.BackdropHue : Colors.GreyMedium);
			DrawRect(batch, area, _HueEdge, true);
			_Caption.Draw(batch, new Point(position.X + 4, position.Y + (Height - _Caption.Height) / 2));

			base.Draw(batch, position, totalSeconds);
		}
	}
}
