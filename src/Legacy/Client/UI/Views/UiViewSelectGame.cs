/*
 * The select-game screen (ModeSelectGame): a row for each choice the mode allows, its button and
 * its description, as the launcher page lays out its rows.
 */
using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client.Modes;

namespace BELRIRA.Legacy.Client.UI.Views;
/// <summary>
/// Lays out the screen top to bottom: a gold bevel frame inset 4 pixels, the version string, a
/// centred title, then one button-and-description row for each allowed choice, in the order
/// Yserbius, Twinion, dev kit. Each button's handler calls back into ModeSelectGame.
/// </summary>
internal class UiViewSelectGame : UiAScreen
{
	private readonly ModeSelectGame _Mode;

	internal UiViewSelectGame(ModeSelectGame mode)
		: base(Colors.UiNeutralDarkPurple, null, 4)
	{
		_Mode = mode;
	}

	override internal void Initialize()
	{
		base.Initialize();
		UiCtors.CreateFrameBevel(this, 4, 4, Width - 8, Height - 8, Colors.UiNeutralGold, Color.Transparent, 1);
		ShowVersionString(this);
		UiCtors.CreateLabel(this, Html.Build(Html.Center, Html.SpanLargeGold, AutoLocalizeNumbers.Localize(LocIdx.SelectGame)), 0, 12, Width, 20, drawTextShadow: true, collapse: false);
		// Rows start at 40, just under the title label, which ends at 12 + 20 = 32.
		int y = 40;
		if (_Mode.AllowsYserbius)
		{
			y = AddChoice(y, LocIdx.SelectYs, LocIdx.SelectYsDesc, c => _Mode.SelectGame(GameIDs.Yserbius));
		}
		if (_Mode.AllowsTwinion)
		{
			y = AddChoice(y, LocIdx.SelectTw, LocIdx.SelectTwDesc, c => _Mode.SelectGame(GameIDs.Twinion));
		}
		if (_Mode.AllowsDevKit)
		{
			// The returned y is not needed here, since no row follows the dev kit.
			AddChoice(y, LocIdx.SelectDevKit, LocIdx.SelectDevKitDesc, c => _Mode.SelectDevKit());
		}
	}

	private int AddChoice(int y, int locName, int locDescription, AControl.ControlEventHandler onClick)
	{
		UiCtors.CreateButton_Standard(this, 20, y, 80, 16, AutoLocalizeNumbers.Localize(locName), Colors.WizardPurple, null, onClick);
		UiCtors.CreateLabel(this, AutoLocalizeNumbers.Localize(locDescription), 110, y + 4, Width - 130, 10, drawTextShadow: true, collapse: true);
		// ChildLast is the description label just added. For a row at y 40 with a ten-high label
		// at 44, the next row starts at 54 + 10 = 64.
		return ChildLast.Bottom + 10;
	}
}
