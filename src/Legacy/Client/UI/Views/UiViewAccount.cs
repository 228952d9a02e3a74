/*
 * The account page (ModeAccount): the title and a back button, a waiting line until the account's
 * data comes, then a row for each of its details and the button that adds or changes the email.
 */
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Bus.API;
using BELRIRA.Packets.Account;

namespace BELRIRA.Legacy.Client.UI.Views;
/// <summary>
/// Builds the account page in two passes. Initialize lays out the sub screen with only a waiting
/// line. A later ShowAccountData call with the response rebuilds it from scratch, since
/// StartNewScreen clears every child first. AddRow returns the next row's top, so the email button
/// always lands under the last row.
/// </summary>
internal class UiViewAccount : UiAScreen
{
	private readonly ModeAccount _Mode;
	/// <summary>
	/// The content area StartNewScreen returned; AddRow places its labels from it, so it must be
	/// set before any row is added.
	/// </summary>
	private Microsoft.Xna.Framework.Rectangle _Area;

	internal UiViewAccount(ModeAccount mode)
		: base(Colors.UiNeutralDarkPurple, null, 4)
	{
		_Mode = mode;
	}

	override internal void Initialize()
	{
		base.Initialize();
		ShowAccountData(null);
	}

	internal void ShowAccountData(SmsgAccountDataResponse p)
	{
		_Area = StartNewScreen(AutoLocalizeNumbers.Localize(LocIdx.AccountTitle), AutoLocalizeNumbers.Localize(LocIdx.Back), c => _Mode.BtnBack_OnClick());
		// A null response means the data has not come yet, and only the waiting line is drawn.
		if (p == null)
		{
			UiCtors.CreateLabel(this, Html.Build(Html.Center, Html.SpanDefaultDdd, AutoLocalizeNumbers.Localize(LocIdx.AccountWaiting)), _Area.X, _Area.Y + 20, _Area.Width, 10);
			return;
		}
		int y = _Area.Y + 10;
		y = AddRow(y, AutoLocalizeNumbers.Localize(LocIdx.AccountName), p.AccountName);
		y = AddRow(y, AutoLocalizeNumbers.Localize(LocIdx.AccountPlayedTime), p.TimePlayedString);
		// With no Features the value is null, and AddRow shows an empty cell.
		y = AddRow(y, AutoLocalizeNumbers.Localize(LocIdx.AccountAccessLevel), _Mode.Features?.AccessLevel.ToString());
		y = AddRow(y, AutoLocalizeNumbers.Localize(LocIdx.AccountEmailOptions), string.IsNullOrEmpty(p.Email) ? AutoLocalizeNumbers.Localize(LocIdx.AccountEmailInfo) : p.Email);
		UiCtors.CreateButton_Standard(this, _Area.X + 10, y + 6, 120, 16, AutoLocalizeNumbers.Localize(string.IsNullOrEmpty(p.Email) ? LocIdx.AccountAddEmail : LocIdx.AccountChangeEmail), Colors.WizardPurple, null, c => _Mode.BtnEmail_OnClick());
	}

	/// <summary>
	/// Each row is 16 high, starting at _Area.Y + 10, so the four rows sit at +10, +26, +42 and
	/// +58, and the email button sits at +80.
	/// </summary>
	private int AddRow(int y, string name, string value)
	{
		UiCtors.CreateLabel(this, Html.Build(Html.SpanDefaultDdd, name), _Area.X + 10, y, 110, 10);
		UiCtors.CreateLabel(this, Html.Build(Html.SpanDefaultFff, value ?? string.Empty), _Area.X + 130, y, _Area.Width - 140, 10);
		return y + 16;
	}
}
