/*
 * The base of the game's screens (patch, login, gallery, tavern, street, dungeon views): a frame
 * that covers the screen, filled with the screen's hue and bevelled from its edge hue (the fill's
 * when none is given). The screen being built sets the internal resolution to its own: hi-res
 * 480 by 360 or the legacy 320 by 200. The helpers build the parts several screens share: the
 * disclaimer and version lines at the bottom, the main and right panels of the two-column
 * layout with the gallery's buttons, and a sub screen with a title and back and next buttons.
 */
using System;
using BELRIRA.Core.FileSystem;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiAScreen : Frame
	{
		/// <summary>
		/// Width of the main panel of the two-column layout; the right panel takes the rest.
		/// </summary>
		internal int YsMainFrameWidthHiRes => 360;
		internal int YsMainFrameWidth => IsHiRes ? YsMainFrameWidthHiRes : 248;

		internal virtual bool IsHiRes => Settings.IsHiResMode;

		internal override bool WillExpandToFitContents => false;

		internal UiAScreen(Color? hueFill = null, Color? hueEdge = null, int bevelAmount = 0)
			: base(0, 0, hueEdge ?? hueFill ?? Color.Transparent, hueFill ?? Color.Transparent)
		{
			BevelAmount = bevelAmount;
			// Each screen says whether it is hi-res: the screen being built sets the internal
			// resolution (and the hi-res variants of the controls built for it).
			Settings.IsHiResMode = IsHiRes;
			Size = ScreenSize;
		}

		private Point ScreenSize => IsHiRes ? ResolutionInternal.Current : ResolutionInternal.SizeLegacy;

		internal override void Initialize()
		{
			Size = ScreenSize;
			Position = new Point((UserInterface.Width - Width) / 2, (UserInterface.Height - Height) / 2);
			base.Initialize();
		}

		/// <summary>
		/// The build of the running client in the bottom right corner.
		/// </summary>
		internal static void ShowVersionString(UiAScreen owner)
		{
			owner.ChildAdd(4, owner.Height - 12, new Label(owner.Width - 10, 8, Html.Build(Html.Right, Html.SpanSmallDdd, "v", Platform.BuildIDRunning)));
		}

		/// <summary>
		/// The disclaimer centred above the version line; returns its top, the height left above
		/// it for the screen's content.
		/// </summary>
		internal static int ShowDisclaimerAndVersionString(UiAScreen owner)
		{
			ShowVersionString(owner);
			// The disclaimer is a localized string: before the file system is loaded (the patch view
			// of a fresh local client app) Localized cannot load, and the version line stands alone.
			if (!CoreBusServices.ServiceExists<LPKFileSystem>())
			{
				return owner.Height - 14;
			}
			var disclaimer = new Label(owner.Width - 24, 0, Html.Build(Html.Center, Html.SpanSmallDdd, AutoLocalizeNumbers.Localize(LocIdx.Disclaimer)));
			owner.ChildAdd(12, owner.Height - 14 - disclaimer.Height, disclaimer);
			return disclaimer.Y;
		}

		/// <summary>
		/// Clears the screen and starts a sub screen: the title at the top, a button at the top
		/// left going back and, when given, one at the top right going on. Returns the area left
		/// for the sub screen's content.
		/// </summary>
		internal Rectangle StartNewScreen(string title, string backCaption, ControlEventHandler onBack, string nextCaption = null, ControlEventHandler onNext = null)
		{
			ChildrenClear();
			UiCtors.CreateFrameBevel(this, 4, 4, Width - 8, Height - 8, Colors.UiNeutralGold, Color.Transparent, 1);
			ChildAdd(0, 10, new Label(Width, 14, Html.Build(Html.Center, Html.SpanLargeGold, title)) { DrawTextShadow = true });
			UiCtors.CreateButton_Standard(this, 8, 8, 60, 15, Html.Build(Html.SpanDefault000, backCaption), Colors.GreyMedium, null, onBack);
			if (nextCaption != null)
				UiCtors.CreateButton_Standard(this, Width - 68, 8, 60, 15, Html.Build(Html.SpanDefault000, nextCaption), Colors.GreyMedium, null, onNext);
			return new Rectangle(8, 30, Width - 16, Height - 38);
		}

		/// <summary>
		/// The main panel, mainWidth wide, and the right panel beside it, both spanning the height.
		/// </summary>
		internal static void CreateFramesTwoHorizontal(UiAScreen owner, Color hue, int mainWidth, out Frame main, out Frame right)
		{
			main = UiCtors.CreateFrameBevel(owner, 2, 2, mainWidth - 2, owner.Height - 4, hue, hue, 1);
			right = UiCtors.CreateFrameBevel(owner, mainWidth + 2, 2, owner.Width - mainWidth - 4, owner.Height - 4, hue, hue, 1);
		}

		/// <summary>
		/// The gallery's buttons, from the top of the right panel down.
		/// </summary>
		internal static void CreateButtonsForGalleryRightFrame(Frame rightFrame, ControlEventHandler onAccount, ControlEventHandler onOptions, ControlEventHandler onLogOut, ControlEventHandler onSwitchGame)
		{
			int w = rightFrame.Width - 8;
			UiCtors.CreateButton_BigGallery(rightFrame, 4, 6, w, 16, AutoLocalizeNumbers.Localize(LocIdx.AccountTitle), onAccount);
			UiCtors.CreateButton_BigGallery(rightFrame, 4, 26, w, 16, AutoLocalizeNumbers.Localize(LocIdx.Options), onOptions);
			UiCtors.CreateButton_BigGallery(rightFrame, 4, 46, w, 16, "Switch Game", onSwitchGame);
			UiCtors.CreateButton_BigGallery(rightFrame, 4, 66, w, 16, AutoLocalizeNumbers.Localize(LocIdx.LogOut), onLogOut);
		}

		/// <summary>
		/// A button at the bottom of the right panel that opens the newsletter sign-up.
		/// </summary>
		internal static void CreateNewsletterSignupButtonRightFrame(Frame rightFrame, Action onSignup)
		{
			UiCtors.CreateButton_BigGallery(rightFrame, 4, rightFrame.Height - 22, rightFrame.Width - 8, 16, AutoLocalizeNumbers.Localize(LocIdx.AccountAddEmailBtn), c => onSignup?.Invoke());
		}
	}
}
