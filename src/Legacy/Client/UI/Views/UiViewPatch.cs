/*
 * Drives the launcher screen. CreateBackdrop clears the screen and draws the frame, the version
 * text, the title and a new status list. ShowConsolePage leaves it as a bare log, while
 * ShowLauncherPage adds an Update or Play row, a Windows-only Repair row and an Uninstall row,
 * each with a caller-supplied handler. Every click disables the screen's controls before its
 * handler runs, so the caller has to call EnableControls to make them usable again.
 */
using Microsoft.Xna.Framework;

using System;

using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using BELRIRA.Legacy.Client.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Views;
internal class UiViewPatch : UiAScreen
{
	/// <summary>
	/// Handler shape for play and update; the flag selects the dev server.
	/// </summary>
	internal delegate void ActionWithDevServerToggleHandler(bool asDevServer);

	override internal bool IsHiRes
	{
		get {
			return false;
		}
	}

	private RenderedTextList _Status;
	/// <summary>
	/// Id returned by the latest AddEntry, or -1 until a line has been added.
	/// </summary>
	private int _LastEntry = -1;
	private ActionWithDevServerToggleHandler _ClickPlay;
	private ActionWithDevServerToggleHandler _ClickUpdate;
	private Action _ClickRepair;
	private Action _ClickUninstall;

	internal UiViewPatch()
		: base(Colors.UiNeutralDarkPurple, null, 4)
	{

	}

	internal void AddStatusText(string caption)
	{
		// A null caption is stored as an empty line, and the id is kept so RemoveLastText can
		// remove this line.
		_LastEntry = _Status.AddEntry(caption ?? "", out var _);
	}

	internal void RemoveLastText()
	{
		_Status.RemoveEntry(_LastEntry);
	}

	internal void EnableControls()
	{
		// Only the screen's direct children are visited.
		foreach (AControl child in base.Children)
		{
			child.IsEnabled = true;
		}
	}

	internal void DisableControls()
	{
		foreach (AControl child in base.Children)
		{
			child.IsEnabled = false;
		}
	}

	internal void ShowConsolePage()
	{
		CreateBackdrop();
	}

	/// <summary>
	/// Everything is cleared and _Status is replaced, so earlier status lines and buttons do not
	/// survive a page switch, and AddStatusText only works after this call.
	/// </summary>
	private AControl CreateBackdrop()
	{
		ChildrenClear();
		UiCtors.CreateFrameBevel(this, 4, 4, Width - 8, Height - 8, Colors.UiNeutralGold, Color.Transparent, 1);
		// Local client app builds show a disclaimer with the version; other builds show the
		// version only.
		if (Platform.IsRunningAsLocalClientApp)
		{
			ShowDisclaimerAndVersionString(this);
		}
		else
		{
			ShowVersionString(this);
		}
		UiCtors.CreateLabel(this, Html.Build(Html.Center, Html.SpanLarge(Color.White), (!Platform.IsDevelopmentServerBuild) ? "MedievaLands Launcher" : "MedievaLands Launcher [Dev Server]"), 0, 12, Width, 20, drawTextShadow: false, collapse: false);
		_Status = ChildAdd(20, 30, new RenderedTextList(280, 130, 18)
		{
			DrawTextShadow = true
		});
		return this;
	}

	/// <summary>
	/// Rows stack from y = 50, and each later row starts 10 pixels below the previous row's label,
	/// so the rows move up when Repair is left out. Each label sits 4 or 5 pixels below its
	/// button's top, read from ChildLast, which is the button just added.
	/// </summary>
	internal void ShowLauncherPage(bool isUpdateAvailable, ActionWithDevServerToggleHandler clickPlay, ActionWithDevServerToggleHandler clickUpdate, Action clickRepair, Action clickUninstall)
	{
		CreateBackdrop();
		_ClickPlay = clickPlay;
		_ClickUpdate = clickUpdate;
		_ClickRepair = clickRepair;
		_ClickUninstall = clickUninstall;
		int y = 50;
		if (isUpdateAvailable)
		{
			AddStatusText("A new patch is available!");
			UiCtors.CreateButton_Standard(this, 20, y, 60, 16, "Update", Colors.WizardPurple, null, BtnUpdate_Click);
			UiCtors.CreateLabel(this, "Download the latest patch and play MedievaLands!", 90, ChildLast.Y + 4, 200, 10, drawTextShadow: true, collapse: true);
		}
		else
		{
			AddStatusText("Your version is up to date!");
			UiCtors.CreateButton_Standard(this, 20, y, 60, 16, "Play", Colors.WizardPurple, null, BtnPlay_Click);
			UiCtors.CreateLabel(this, "Click here to play MedievaLands!", 90, ChildLast.Y + 5, 200, 10, drawTextShadow: true, collapse: true);
		}
		if (Platform.PlatformType == Platform.WINDOWS)
		{
			y = ChildLast.Bottom + 10;
			UiCtors.CreateButton_Standard(this, 20, y, 60, 16, "Repair", Colors.WizardPurple, null, BtnRepair_Click);
			UiCtors.CreateLabel(this, "If the game doesn't work, you can Repair the game files. This will delete the game files and download a new copy.", 90, ChildLast.Y + 5, 200, 10, drawTextShadow: true, collapse: true);
		}
		y = ChildLast.Bottom + 10;
		UiCtors.CreateButton_Standard(this, 20, y, 60, 16, "Uninstall", Colors.WizardPurple, null, BtnUninstall_Click);
		UiCtors.CreateLabel(this, "Click here to remove ALL files in " + Platform.PathLocal, 90, ChildLast.Y + 5, 200, 10, drawTextShadow: true, collapse: true);
	}

	private void BtnPlay_Click(AControl c)
	{
		// Controls are disabled before the handler runs, so another button cannot fire until the
		// caller enables them again.
		DisableControls();
		_ClickPlay?.Invoke(asDevServer: false);
	}

	private void BtnUpdate_Click(AControl c)
	{
		DisableControls();
		_ClickUpdate?.Invoke(asDevServer: false);
	}

	private void BtnPlayDev_Click(AControl c)
	{
		// The dev-server variants pass true to the same handlers.
		DisableControls();
		_ClickPlay?.Invoke(asDevServer: true);
	}

	private void BtnUpdateDev_Click(AControl c)
	{
		DisableControls();
		_ClickUpdate?.Invoke(asDevServer: true);
	}

	private void BtnRepair_Click(AControl c)
	{
		DisableControls();
		_ClickRepair?.Invoke();
	}

	private void BtnUninstall_Click(AControl c)
	{
		DisableControls();
		_ClickUninstall?.Invoke();
	}
}
