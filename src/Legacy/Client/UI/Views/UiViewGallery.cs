/*
 * Shows a character-selection gallery. The constructor stores the starting page and the caller's
 * callbacks. Initialize builds two frames with a waiting label, and UpdateGalleryControls later
 * replaces that label with slot contents once the slot count, reserved names and players arrive.
 * In hi-res mode each of six slots gets its own panel with Create, or Play and Delete, buttons.
 * Otherwise one slot is shown at a time and paged with arrow buttons through GalleryPrev_OnClick,
 * GalleryNext_OnClick and UpdatePage.
 */
using Microsoft.Xna.Framework;

using System;

using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Bus;
using BELRIRA.Legacy.Bus.API;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Views;
internal class UiViewGallery : UiAScreen
{
	/// <summary>
	/// The getter returns true, so UpdateGalleryControls takes the six-panel branch and returns
	/// before the paged layout is built.
	/// </summary>
	override internal bool IsHiRes
	{
		get {
			return true;
		}
	}

	/// <summary>
	/// Number of slots that page navigation wraps over, taken from UpdateGalleryControls.
	/// </summary>
	private int _SlotCount;

	/// <summary>
	/// Parallel arrays indexed by slot: the name reserved for an empty slot, and the slot's player,
	/// or null when the slot is vacant.
	/// </summary>
	private string[] _ExistingNames;
	private GenericPlayer[] _Gallery;
	/// <summary>
	/// Current slot in the paged view, and also the index the paged Play and Create buttons pass to
	/// their callbacks.
	/// </summary>
	private int _Page;

	private Frame _MainFrame;
	private Frame _RightFrame;
	/// <summary>
	/// Widgets of the paged view; they are built in UpdateGalleryControls and AddCharacterBlock and
	/// rewritten by UpdatePage.
	/// </summary>
	private Label _CharacterBlock;
	private Label _CharacterPage;
	private AControl _BtnPlay;
	private AControl _BtnCreate;
	private UiFaceRenderer _Face;

	/// <summary>
	/// Caller-supplied handlers; the two that take an int receive the slot index.
	/// </summary>
	private readonly Action<int> _ClickPlay;
	private readonly Action<int> _ClickCreate;
	private readonly Action _ClickLogout;
	private readonly Action _ClickSwitchGame;

	internal UiViewGallery(int initialPage, Action<int> clickPlay, Action<int> clickCreate, Action clickLogOut, Action clickSwitchGame)
		: base(Colors.UiNeutralLightBlue, null, 1)
	{
		_Page = initialPage;
		_ClickPlay = clickPlay;
		_ClickCreate = clickCreate;
		_ClickLogout = clickLogOut;
		_ClickSwitchGame = clickSwitchGame;
	}

	override internal void Initialize()
	{
		base.Initialize();
		// CreateFrames clears all children first, so a repeated Initialize rebuilds the layout
		// instead of stacking frames.
		CreateFrames(out _MainFrame, out _RightFrame);

		CreateWaitingControls();
	}

	internal void CreateFrames(out Frame main, out Frame right)
	{
		ChildrenClear();
		CreateFramesTwoHorizontal(this, Colors.UiNeutralMediumBlue, YsMainFrameWidth, out main, out right);
	}


	internal void CreateWaitingControls()
	{
		// This label stays until UpdateGalleryControls clears the main frame.
		_MainFrame.ChildAdd(0, 90, new Label(_MainFrame.Width, 40, Html.Build(Html.Center, "Waiting for gallery..."), false));
	}

	/// <summary>
	/// Stores the gallery data and rebuilds the main frame and the right-frame buttons from it. The
	/// hi-res branch reads slots 0 to 5 directly, so names and players need at least six entries.
	/// The paged branch reads every index from 0 to slotCount - 1.
	/// </summary>
	internal void UpdateGalleryControls(int slotCount, string[] names, GenericPlayer[] players)
	{
		_SlotCount = slotCount;
		_ExistingNames = names;
		_Gallery = players;

		_MainFrame.ChildrenClear();
		UiCtors.CreateLabelLarge(_MainFrame, "Gallery", 8, 6, 200);
		CreateButtonsForGalleryRightFrame(_RightFrame, BtnAccount_OnClick, BtnOptions_OnClick, BtnLogOut_OnClick, BtnSwitchGame_OnClick);
		// The newsletter button is added only when the packet handler service reports that signup
		// should be shown.
		if (CoreBusServices.Get<ClientPacketHandlers>(true).ShowNewsletterSignup)
		{
			CreateNewsletterSignupButtonRightFrame(_RightFrame, BtnEmailSignup_OnClick);
		}

		if (IsHiRes)
		{
			int x = 171;
			int y = 106;
			int gap = 4;
			int reducedButtonWidth = 64;
			int buttonHeight = 16;
			// ix = i % 2 picks the column and iy = i / 2 the row. With a 171 by 106 panel and a
			// gap of 4, slot 3 lands at (7 + 175, 21 + 110) = (182, 131).
			for (int i = 0; i < 6; i++)
			{
				int ix = i % 2;
				int iy = i / 2;
				AControl parent = UiCtors.CreateFrameBevel(_MainFrame, 7 + ((gap + x) * ix), 21 + ((gap + y) * iy), x, y, Colors.UiNeutralMediumBlue, Colors.Blackish, -1);
				// Buttons sit 5 pixels above the panel's bottom edge; for a 106-high panel that is
				// 106 - 16 - 5 = 85.
				int buttonY = parent.Height - buttonHeight - 4 - 1;

				GenericPlayer player = _Gallery[i];
				string s = _ExistingNames[i];
				// The click delegates capture this per-iteration copy; capturing the for-loop
				// variable i would give every button its value after the loop ends, 6.
				int index = i;
				// For an empty slot, the text names the reserved name when there is one, and a
				// centred Create button at (171 - 64) / 2 = 53 reports the slot. The continue
				// skips the character widgets.
				if (player == null)
				{
					string newPredictedNamedString = (string.IsNullOrEmpty(s) ? " <br/>A new character" : "A new character<br/>will be named '" + s + "'");
					parent.ChildAdd(0, 6, new Label(parent.Width, 6, "<center style='color: #fff;'><br/> <br/>" + newPredictedNamedString, false));
					UiCtors.CreateButton_BigGallery(parent, (parent.Width - reducedButtonWidth) / 2, buttonY, reducedButtonWidth, buttonHeight, "Create", null).SubscribeToMouseClickLMB(delegate
					{
						_ClickCreate(index);
					});
					continue;
				}
				// For an occupied slot, a framed face sits on the left, and the identity text is
				// placed right of that frame through ChildLast.Right.
				UiCtors.CreateFrameBevel(parent, 12, 6, 64, 74, Colors.UiNeutralMediumBlue, Colors.Blackish, -1);
				parent.ChildLast.ChildAdd(1, 1, new UiFaceRenderer(62, 72, true, 1.1f)).ChangeAppearance(player);
				// The text colour comes from the character's class; a player that is not a
				// YsPlayer uses ECharacterClass.None.
				Color classColor = Colors.GetColorFromClassLight((player as YsPlayer)?.Class ?? ECharacterClass.None);
				string identityString = "<center style='color: #" + Colors.GetHexFromColor(classColor, 1f) + ";'>" + player.ClientOnly_GetIdentityString();
				parent.ChildAdd(parent.ChildLast.Right, 12, new Label(parent.Width - parent.ChildLast.Right, 6, identityString, false));
				// Play and Delete are centred as a pair with gap * 4 = 16 between them, so Play
				// starts at (171 - 144) / 2 = 13. Delete follows ChildLast, the Play button, at 13
				// + 64 + 16 = 93.
				UiCtors.CreateButton_BigGallery(parent, (parent.Width - ((reducedButtonWidth * 2) + gap * 4)) / 2, buttonY, reducedButtonWidth, buttonHeight, "Play", null).SubscribeToMouseClickLMB(delegate
				{
					_ClickPlay(index);
				});
				// Delete reports the slot through the create callback, the same one the paged
				// view's CREATE/DELETE button uses.
				UiCtors.CreateButton_BigGallery(parent, parent.ChildLast.X + parent.ChildLast.Width + gap * 4, buttonY, reducedButtonWidth, buttonHeight, "Delete", null).SubscribeToMouseClickLMB(delegate
				{
					_ClickCreate(index);
				});
			}
			return;
		}
		// The paged layout has one character block, two buttons side by side at y 120, and the
		// arrows beneath.
		int spacing = 3;
		int buttonHeight2 = 16;
		int buttonWidth = 64;
		AddCharacterBlock(_MainFrame, 108, 38, 100, 70, null);
		// Captions are left empty here because UpdatePage sets them per slot.
		_BtnPlay = UiCtors.CreateButton_BigGallery(_MainFrame, (_MainFrame.Width - ((buttonWidth * 2) + spacing)) / 2, 120, buttonWidth, buttonHeight2, string.Empty, null).SubscribeToMouseClickLMB(BtnPlay_OnClick);
		_BtnCreate = UiCtors.CreateButton_BigGallery(_MainFrame, _BtnPlay.X + _BtnPlay.Width + spacing, 120, buttonWidth, buttonHeight2, string.Empty, null).SubscribeToMouseClickLMB(BtnCreate_OnClick);
		AddBackForthButtons(_MainFrame, 105, 150);
		// A starting page of 255 is replaced by 0 before UpdatePage indexes the arrays with _Page.
		if (_Page == 255)
		{
			_Page = 0;
		}
		UpdatePage();
	}

	/// <summary>
	/// Draws a 41 by 18 black box inside a bevel one pixel larger on each side. Left and right
	/// arrow icons sit 20 pixels apart, and each icon gets a separate "-on" texture.
	/// </summary>
	private void AddBackForthButtons(AControl parent, int x, int y)
	{
		UiCtors.CreateFrameBevel(parent, x - 1, y - 1, 43, 20, Colors.UiNeutralMediumBlue, Colors.UiNeutralMediumBlue, -1);
		UiCtors.CreateFrame(parent, x, y, 41, 18, Colors.EdgeBlack, Colors.EdgeBlack);
		IBelriraTexture textureIcons = BelriraTexture.FromFile("Common\\Textures\\ui.png");
		parent.ChildAdd(x, y, new IconInput(textureIcons.GetNamedLocalTexture("arrow-left"), GalleryPrev_OnClick).SetTextures(null, textureIcons.GetNamedLocalTexture("arrow-left-on")));
		parent.ChildAdd(x + 20, y, new IconInput(textureIcons.GetNamedLocalTexture("arrow-right"), GalleryNext_OnClick).SetTextures(null, textureIcons.GetNamedLocalTexture("arrow-right-on")));
	}

	/// <summary>
	/// The face frame uses a fixed x of 39, while x, y, w and h size the text frame; both frames
	/// share y. The page counter sits 9 pixels above the text frame's bottom, and the identity
	/// label 12 pixels below its top.
	/// </summary>
	private void AddCharacterBlock(AControl parent, int x, int y, int w, int h, GenericPlayer m)
	{
		UiCtors.CreateFrameBevel(parent, 39, y, 64, 70, Colors.UiNeutralMediumBlue, Colors.Blackish, -1);
		_Face = parent.ChildLast.ChildAdd(1, 1, new UiFaceRenderer(62, 68, true, 1f));
		Frame text = UiCtors.CreateFrameBevel(parent, x, y, w, h, Colors.UiNeutralMediumBlue, Colors.Blackish, -1);
		_CharacterPage = text.ChildAdd(0, text.Height - 9, new Label(text.Width, 8, string.Empty, false));
		_CharacterBlock = text.ChildAdd(0, 12, new Label(text.Width, 64, string.Empty, false));
	}

	private void BtnPlay_OnClick(AControl c)
	{
		// Both paged buttons pass the current page as the slot index.
		_ClickPlay(_Page);
	}

	private void BtnCreate_OnClick(AControl c)
	{
		_ClickCreate(_Page);
	}

	private void BtnAccount_OnClick(AControl c)
	{
		// Replaces the current mode with the account mode and gives it ModeGallery's type.
		CoreBusServices.Get<CoreKernel>(true).LoadMode(new ModeAccount(typeof(ModeGallery)));
	}

	private void BtnOptions_OnClick(AControl c)
	{
		UiWindowOptions.Show(null);
	}

	private void BtnLogOut_OnClick(AControl c)
	{
		_ClickLogout();
	}

	private void BtnSwitchGame_OnClick(AControl c)
	{
		_ClickSwitchGame();
	}

	/// <summary>
	/// Wraps backward: with 4 slots, going back from page 0 gives -1, which becomes 3.
	/// </summary>
	private void GalleryPrev_OnClick(AControl c)
	{
		_Page--;
		if (_Page < 0)
		{
			_Page = _SlotCount - 1;
		}
		UpdatePage();
	}

	/// <summary>
	/// Wraps forward: with 4 slots, page 3 + 1 = 4 becomes 0.
	/// </summary>
	private void GalleryNext_OnClick(AControl c)
	{
		_Page++;
		if (_Page >= _SlotCount)
		{
			_Page = 0;
		}
		UpdatePage();
	}

	/// <summary>
	/// Refreshes the paged view for _Page, with the counter showing _Page + 1 over _SlotCount, such
	/// as 1 / 4 for page 0. A vacant slot hides the face and the Play button and labels the other
	/// button CREATE. An occupied slot shows the face, the class-coloured identity, PLAY and
	/// DELETE.
	/// </summary>
	private void UpdatePage()
	{
		GenericPlayer m = _Gallery[_Page];
		string existingName = _ExistingNames[_Page];
		_CharacterPage.Caption = Html.Build(Html.Center, Html.SpanDefaultDdd, _Page + 1, "/", _SlotCount);
		if (m == null)
		{
			_Face.IsVisible = false;
			if (!string.IsNullOrEmpty(existingName))
			{
				_CharacterBlock.Caption = "<center><br/><br/>(Vacant)<br/>Will be named<br/>'" + existingName + "'";
			}
			else
			{
				_CharacterBlock.Caption = "<center><br/> <br/> <br/>(Vacant)";
			}
			_BtnPlay.IsVisible = false;
			(_BtnCreate as Button).Caption = Html.Build(Html.SpanLargeDdd, "CREATE");
			return;
		}
		if (_Face != null)
		{
			_Face.ChangeAppearance(m);
			_Face.IsVisible = true;
		}
		Color classColor = Colors.GetColorFromClassLight((m as YsPlayer)?.Class ?? ECharacterClass.None);
		_CharacterBlock.Caption = "<center style='color: #" + Colors.GetHexFromColor(classColor, 1f) + ";'>" + m.ClientOnly_GetIdentityString();
		(_BtnPlay as Button).Caption = Html.Build(Html.SpanLargeDdd, "PLAY");
		_BtnPlay.IsVisible = true;
		(_BtnCreate as Button).Caption = Html.Build(Html.SpanLargeDdd, "DELETE");
	}

	/// <summary>
	/// Handles the newsletter button; unlike the other handlers, it takes no control argument.
	/// </summary>
	private void BtnEmailSignup_OnClick()
	{
		UiWindowEmailPrompt.Show(null);
	}
}
