/*
 * The character editor of AModeCharEdit: character creation from the gallery (ModeCreateChar) and
 * the keep (ModeEditChar). The main panel shows one page of ECharacterPage at a time, the right
 * panel a button for each page (up to MaxGallery when creating, MaxKeep in the keep), Done, Cancel
 * when creating, and the gold, message and error lines. Identity: name, epithet, race, class and
 * alignment (only the epithet once created); a new race or class takes its starting attributes and
 * points from the game's progression tables. Stats, Spells and Skills: the points to put in each
 * attribute, spell and skill, up to the points the character has. Appearance: each part of the face
 * in turn, shown on the face. Buy: the vendor container's wares; Sell: what the inventory holds
 * that the vendor takes; Bank: the equipment, the inventory, the bank and its expansion (in the keep
 * an item picked up is drawn on the pointer, and wares that arrive show on the open Buy page). Done checks
 * the identity (ClientSideCharacterSanity) before handing on; the edits are kept in the mode's fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client.Modes.CharEdit;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems.Sanity;
using BELRIRA.Packets.Gallery;

namespace BELRIRA.Legacy.Client.UI.Views;
/// <summary>
/// Every change rebuilds the page on show. ShowPage saves typed text, clears the main panel and its
/// per-page references, then calls that page's builder. Each click handler edits the mode's fields
/// and then calls ShowPage again. The mode drives the view back through the methods of its region,
/// so the view keeps little state of its own: the page, the sell rows and the bank cost. In the
/// keep, Initialize subscribes to item updates and raises the pointer's picked-up flag, and Dispose
/// undoes both under the same condition.
/// </summary>
internal class UiViewCharEdit : UiAScreen
{
	/// <summary>
	/// Always hi-res. Because UiAScreen's constructor writes this into Settings.IsHiResMode,
	/// building this screen switches the UI to hi-res, and YsMainFrameWidth becomes 360.
	/// </summary>
	override internal bool IsHiRes
	{
		get {
			return true;
		}
	}

	/// <summary>
	/// Upper bound on a spell's or skill's level plus its allocated points; ChangePoints refuses to
	/// add past it.
	/// </summary>
	private const int MaxSkillLevel = 12;

	private readonly AModeCharEdit _Mode;
	/// <summary>
	/// Called by BtnDone_OnClick only after the identity passes its check.
	/// </summary>
	private readonly Action _ClickDone;
	private readonly Action _ClickCancel;
	private readonly Action<Serial, Serial> _BuyItem;
	/// <summary>
	/// Called with the inventory item's serial. The row goes away only when the mode calls
	/// RemoveItemFromSellTable back.
	/// </summary>
	private readonly Action<int> _SellItem;

	/// <summary>
	/// The page now shown. The item-update handler and ShowExpandBankButton rebuild only while it
	/// is their page.
	/// </summary>
	private ECharacterPage _Page;
	private Frame _MainFrame;
	private Frame _RightFrame;
	private Label _LblGold;
	private Label _LblMessage;
	/// <summary>
	/// These page controls are non-null only while their page is shown. ShowPage nulls them when it
	/// clears the frame, and KeepTypedText relies on that.
	/// </summary>
	private TextEntry _TxtName;
	private TextEntry _TxtEpithet;
	private UiFaceRenderer _Face;
	/// <summary>
	/// -1 hides the expand-bank button; any other value is the cost shown on it.
	/// </summary>
	private int _BankExpandCost = -1;
	/// <summary>
	/// Sell page rows keyed by item serial, so a sold item's three controls can be disposed without
	/// rebuilding the page. Emptied on every page change.
	/// </summary>
	private readonly Dictionary<int, List<AControl>> _SellRows = new Dictionary<int, List<AControl>>();

	internal UiViewCharEdit(AModeCharEdit owner, Action done_OnClick, Action cancel_OnClick, Action<Serial, Serial> buyItem, Action<int> sellItem)
		: base(Colors.UiNeutralLightBlue, null, 1)
	{
		_Mode = owner;
		_ClickDone = done_OnClick;
		_ClickCancel = cancel_OnClick;
		_BuyItem = buyItem;
		_SellItem = sellItem;
	}

	private QuarizaAssetProvider Assets => CoreBusServices.Get<QuarizaAssetProvider>(true);

	/// <summary>
	/// Initialize makes a button for every page from Identity through this one, so the enum's order
	/// decides which pages each mode offers.
	/// </summary>
	private ECharacterPage LastPage => _Mode.IsCharacterCreation ? ECharacterPage.MaxGallery : ECharacterPage.MaxKeep;

	override internal void Initialize()
	{
		base.Initialize();
		if (_Mode.IsCharacterCreation)
		{
			// Applied before any page is built, so the Stats and points pages start from the
			// default race and class; in the keep the mode's values stand.
			ApplyProgression();
		}
		CreateFramesTwoHorizontal(this, Colors.UiNeutralMediumBlue, YsMainFrameWidth, out _MainFrame, out _RightFrame);

		int y = 6;
		for (ECharacterPage page = ECharacterPage.Identity; page <= LastPage; page++)
		{
			// Copied on each pass because the for loop's variable is shared by all the lambdas;
			// without the copy every button would show the page after LastPage.
			ECharacterPage shown = page;
			// Drops "Items" from the name, so ItemsBuy shows as Buy.
			UiCtors.CreateButton_BigGallery(_RightFrame, 4, y, _RightFrame.Width - 8, 16, page.ToString().Replace("Items", string.Empty), c => ShowPage(shown));
			y += 20;
		}
		y += 8;
		UiCtors.CreateButton_BigGallery(_RightFrame, 4, y, _RightFrame.Width - 8, 16, "Done", BtnDone_OnClick);
		if (_Mode.IsCharacterCreation)
		{
			UiCtors.CreateButton_BigGallery(_RightFrame, 4, y + 20, _RightFrame.Width - 8, 16, AutoLocalizeNumbers.Localize(LocIdx.Cancel), c => _ClickCancel());
		}
		// Gold and message lines are pinned to the panel's bottom, clear of the page buttons
		// above.
		_LblGold = _RightFrame.ChildAdd(4, _RightFrame.Height - 70, new Label(_RightFrame.Width - 8, 10, string.Empty, false));
		_LblMessage = _RightFrame.ChildAdd(4, _RightFrame.Height - 56, new Label(_RightFrame.Width - 8, 52, string.Empty, false));
		// Only the keep has gold, a vendor and item pickup.
		if (!_Mode.IsCharacterCreation)
		{
			UpdateGoldLabel(_Mode.Gold);
			EventSink.OnItemUpdated += EventSink_OnItemUpdated;
			CoreBusServices.Get<UiPointerController>().ShowPickedupItemOnThisGameMode = true;
		}
		ShowPage(ECharacterPage.Identity);
	}

	internal override void Dispose()
	{
		// Must match Initialize's condition, so the handler is removed exactly when it was added.
		if (!_Mode.IsCharacterCreation)
		{
			EventSink.OnItemUpdated -= EventSink_OnItemUpdated;
			CoreBusServices.Get<UiPointerController>().ShowPickedupItemOnThisGameMode = false;
		}
		base.Dispose();
	}

	/// <summary>
	/// The Buy page shows the vendor's wares as they arrive.
	/// </summary>
	private void EventSink_OnItemUpdated(GenericItem item)
	{
		// Only ModeEditChar has a vendor; during creation this is null.
		GenericItem vendor = (_Mode as ModeEditChar)?.VendorContainer;
		// Rebuilds on an update to the vendor container itself or to anything it holds, and only
		// while Buy is open.
		if (_Page == ECharacterPage.ItemsBuy && vendor != null && (item == vendor || vendor.HasItemBySerial(item.Serial)))
		{
			ShowPage(_Page);
		}
	}

	#region Called by the mode

	internal void ShowMessage(string message)
	{
		_LblMessage.Caption = Html.Build(Html.SpanDefaultFff, message);
	}

	internal void ShowError(string message)
	{
		_LblMessage.Caption = Html.Build(Html.Span(Colors.ThiefRed), message);
	}

	internal void UpdateGoldLabel(int gold)
	{
		_LblGold.Caption = Html.Build(Html.SpanDefaultFff, "Gold: ", gold);
	}

	internal void RemoveItemFromSellTable(int itemSoldSerial)
	{
		// Removing the row from the map first means a second call for the same serial does
		// nothing.
		if (_SellRows.Remove(itemSoldSerial, out List<AControl> row))
		{
			foreach (AControl c in row)
			{
				c.Dispose();
			}
		}
	}

	internal void ShowExpandBankButton(int nextBankExpandCost, bool show)
	{
		_BankExpandCost = show ? nextBankExpandCost : -1;
		// If Bank is not open, the cost waits for the next time that page is built.
		if (_Page == ECharacterPage.ItemsBank)
		{
			ShowPage(_Page);
		}
	}

	#endregion

	private void ShowPage(ECharacterPage page)
	{
		// Reads the entries before the clear below removes them; apart from Done, this is the only
		// place typed text is saved.
		KeepTypedText();
		_Page = page;
		_MainFrame.ChildrenClear();
		// The old sell rows pointed at controls just cleared away.
		_SellRows.Clear();
		_TxtName = null;
		_TxtEpithet = null;
		_Face = null;
		UiCtors.CreateLabelLarge(_MainFrame, page.ToString().Replace("Items", string.Empty), 8, 6, 200);
		switch (page)
		{
			case ECharacterPage.Identity: CreateIdentityPage(); break;
			case ECharacterPage.Stats: CreateStatsPage(); break;
			case ECharacterPage.Appearance: CreateAppearancePage(); break;
			case ECharacterPage.Spells: CreatePointsPage(_Mode.Spells, true); break;
			case ECharacterPage.Skills: CreatePointsPage(_Mode.Skills, false); break;
			case ECharacterPage.ItemsBuy: CreateBuyPage(); break;
			case ECharacterPage.ItemsSell: CreateSellPage(); break;
			case ECharacterPage.ItemsBank: CreateBankPage(); break;
		}
	}

	private Label AddLine(int x, int y, int w, string caption)
	{
		return _MainFrame.ChildAdd(x, y, new Label(w, 10, Html.Build(Html.SpanDefaultFff, caption), false) { DrawTextShadow = true });
	}

	#region Identity

	private void CreateIdentityPage()
	{
		AddLine(8, 30, 80, "Name");
		AddLine(8, 50, 80, "Epithet");
		// The name is typed only when creating without a preset name. Otherwise it is plain text
		// and _TxtName stays null, so KeepTypedText leaves IdentityName alone.
		if (_Mode.IsCharacterCreation && string.IsNullOrEmpty(_Mode.PresetName))
		{
			_TxtName = UiCtors.CreateTextEntry(_MainFrame, 90, 28, 140, 14, _Mode.IdentityName, 12);
		}
		else
		{
			AddLine(90, 30, 140, _Mode.IdentityName);
		}
		_TxtEpithet = UiCtors.CreateTextEntry(_MainFrame, 90, 48, 140, 14, _Mode.IdentityEpithet, 12);

		// The first argument becomes the selector's ID, which ChangeIdentity switches on: 0 race,
		// 1 class, 2 alignment.
		AddIdentityRow(0, 74, "Race", _Mode.IdentityRace.ToString(), LocIdx.RaceDescriptions, (int)_Mode.IdentityRace);
		AddIdentityRow(1, 110, "Class", _Mode.IdentityClass.ToString(), LocIdx.GuildDescriptions, (int)_Mode.IdentityClass);
		AddIdentityRow(2, 146, "Alignment", _Mode.IdentityAlignment.ToString(), LocIdx.AlignmentDescriptions, (int)_Mode.IdentityAlignment);

		if (!_Mode.IsCharacterCreation)
		{
			AddLine(8, 190, 300, Html.Build("Level ", _Mode.Level, ", experience ", _Mode.Experience, " of ", _Mode.ExpAtNextLevel));
		}
	}

	private void AddIdentityRow(int id, int y, string name, string value, int locDescriptions, int index)
	{
		AddLine(8, y + 4, 80, name);
		UiCtors.CreateHorizSelector(_MainFrame, id, 90, y, 140, 16, Identity_OnPrevious, Identity_OnNext, _Mode.IsCharacterCreation, Html.Build(Html.Center, Html.SpanDefault111, value));
		Localized descriptions = AutoLocalizeNumbers.Localize(locDescriptions);
		// An index past the localized array gets an empty description rather than a failed lookup.
		_MainFrame.ChildAdd(90, y + 18, new Label(_MainFrame.Width - 100, 16, Html.Build(Html.SpanSmallDdd, index < descriptions.ArrayLength ? descriptions[index] : string.Empty), false));
	}

	private void Identity_OnPrevious(AControl c) => ChangeIdentity(c.ID, -1);

	private void Identity_OnNext(AControl c) => ChangeIdentity(c.ID, 1);

	/// <summary>
	/// Steps the race, class or alignment round its values; a new race or class starts its
	/// attributes and points over.
	/// </summary>
	private void ChangeIdentity(int id, int step)
	{
		switch (id)
		{
			case 0: _Mode.IdentityRace = (ECharacterRace)Wrap((int)_Mode.IdentityRace + step, (int)ECharacterRace.Max); break;
			case 1: _Mode.IdentityClass = (ECharacterClass)Wrap((int)_Mode.IdentityClass + step, (int)ECharacterClass.Max); break;
			case 2: _Mode.IdentityAlignment = (ECharacterAlignment)Wrap((int)_Mode.IdentityAlignment + step, (int)ECharacterAlignment.Max); break;
		}
		// Alignment leaves the progression alone; a new race or class takes back every point put
		// in.
		if (id != 2)
		{
			ApplyProgression();
		}
		ShowPage(ECharacterPage.Identity);
	}

	/// <summary>
	/// Both ends are inclusive: with max 3, stepping forward from 3 gives 0, and stepping back from
	/// 0 gives 3.
	/// </summary>
	private static int Wrap(int value, int max) => value < 0 ? max : (value > max ? 0 : value);

	/// <summary>
	/// A new character's attributes from the starting table of its race and class, and its
	/// attribute, spell and skill points, and the spell and skill it may put them in, from the
	/// first level of its class's progression (a spell or skill column holds its index plus one;
	/// 0 names none). Points put in before are taken back.
	/// </summary>
	private void ApplyProgression()
	{
		QuarizaAssetProvider assets = Assets;
		var initial = assets?.GetProgressionInitial((int)_Mode.IdentityRace, (int)_Mode.IdentityClass);
		var level = assets?.GetProgressionLevel((int)_Mode.IdentityClass, 1);
		// Without the provider or either table row, nothing changes and the old values stay.
		if (initial == null || level == null)
		{
			return;
		}
		_Mode.Level = 1;
		_Mode.AttributeStrength = initial.Strength;
		_Mode.StrengthMax = initial.StrengthMax;
		_Mode.AttributeDefense = initial.Defense;
		_Mode.DefenseMax = initial.DefenseMax;
		_Mode.AttributeAgility = initial.Agility;
		_Mode.AgilityMax = initial.AgilityMax;
		_Mode.AttributeInitiative = initial.Initiative;
		_Mode.InitiativeMax = initial.InitiativeMax;
		_Mode.AttributeDexterity = initial.Dexterity;
		_Mode.AttributeHealth = initial.Hits;
		_Mode.AttributeMana = initial.Mana;
		_Mode.AttributePoints = level.AbiPts;
		_Mode.AttributePointsSpent = 0;
		// Zeroes every stat allocation in place, matching AttributePointsSpent reset above.
		Array.Clear(_Mode.AttributePointAllocations);
		_Mode.SpellPoints = level.SpPts;
		_Mode.SpellPointsSpent = 0;
		_Mode.SkillPoints = level.SkPts;
		_Mode.SkillPointsSpent = 0;
		_Mode.Spells.Clear();
		_Mode.Skills.Clear();
		// A column of 3 adds spell index 2. A spell named in both columns is added once.
		foreach (byte spell in new[] { level.Spell0, level.Spell1 })
		{
			if (spell > 0 && !_Mode.Spells.Exists(d => d.Index == spell - 1))
			{
				_Mode.Spells.Add(new PointAllocation((byte)(spell - 1), 0));
			}
		}
		if (level.Skill > 0)
		{
			_Mode.Skills.Add(new PointAllocation((byte)(level.Skill - 1), 0));
		}
	}

	/// <summary>
	/// Keeps what was typed into the name and epithet in the mode before the page goes.
	/// </summary>
	private void KeepTypedText()
	{
		if (_TxtName != null)
		{
			_Mode.IdentityName = _TxtName.Text;
		}
		if (_TxtEpithet != null)
		{
			_Mode.IdentityEpithet = _TxtEpithet.Text;
		}
	}

	#endregion

	#region Stats

	/// <summary>
	/// The attributes of the stats page's rows, in their order, before the points put in, and
	/// their maxima.
	/// </summary>
	private int[] StatValues => new int[] { _Mode.AttributeStrength, _Mode.AttributeDefense, _Mode.AttributeAgility, _Mode.AttributeInitiative };

	/// <summary>
	/// Same order as StatValues; both arrays are rebuilt on each access, so they read the mode's
	/// current values.
	/// </summary>
	private int[] StatMaxima => new int[] { _Mode.StrengthMax, _Mode.DefenseMax, _Mode.AgilityMax, _Mode.InitiativeMax };

	private void CreateStatsPage()
	{
		int[] values = StatValues;
		int[] maxima = StatMaxima;
		string[] stats = AutoLocalizeNumbers.Localize(QuestStringType.Stats).AsArray();
		string[] names = { "Strength", "Defense", "Agility", "Initiative" };
		AddLine(8, 30, 300, Html.Build("Points to spend: ", _Mode.AttributePoints - _Mode.AttributePointsSpent));
		for (int i = 0; i < names.Length; i++)
		{
			int y = 50 + i * 22;
			AddLine(8, y + 3, 80, names[i]);
			// The row index becomes the buttons' ID, which the handlers use to index StatValues,
			// StatMaxima and AttributePointAllocations.
			Label value = UiCtors.CreateLabelFramedWithLessMoreBtns(_MainFrame, 90, y, 70, 14, 3, true, 16, 2, i, Stat_OnLess, Stat_OnMore);
			// Shown as base plus points put in, over the maximum: base 5 with 2 put in and max 9
			// reads "7 / 9".
			value.Caption = Html.Build(Html.Center, Html.SpanDefault111, values[i] + _Mode.AttributePointAllocations[i], " / ", maxima[i]);
			// Without a localized stat text, the row simply has no description.
			if (stats != null && stats.Length > i)
			{
				AddLine(200, y + 3, _MainFrame.Width - 210, stats[i]);
			}
		}
		AddLine(8, 150, 300, Html.Build("Dexterity ", _Mode.AttributeDexterity, ", health ", _Mode.AttributeHealth, ", mana ", _Mode.AttributeMana));
	}

	private void Stat_OnLess(AControl c, int x, int y, MouseButton btn)
	{
		// Only points put in can be taken back, so the base value never drops.
		if (_Mode.AttributePointAllocations[c.ID] > 0)
		{
			_Mode.AttributePointAllocations[c.ID]--;
			_Mode.AttributePointsSpent--;
		}
		ShowPage(ECharacterPage.Stats);
	}

	private void Stat_OnMore(AControl c, int x, int y, MouseButton btn)
	{
		// Example: base 8 with 1 in and max 9 gives 9, which is not below 9, so a further click is
		// refused.
		if (_Mode.AttributePointsSpent < _Mode.AttributePoints && StatValues[c.ID] + _Mode.AttributePointAllocations[c.ID] < StatMaxima[c.ID])
		{
			_Mode.AttributePointAllocations[c.ID]++;
			_Mode.AttributePointsSpent++;
		}
		ShowPage(ECharacterPage.Stats);
	}

	#endregion

	#region Appearance

	private void CreateAppearancePage()
	{
		UiCtors.CreateFrameBevel(_MainFrame, 8, 30, 64, 74, Colors.UiNeutralMediumBlue, Colors.Blackish, -1);
		// Added inside the bevel frame just created (ChildLast), 1 in from its edge.
		_Face = _MainFrame.ChildLast.ChildAdd(1, 1, new UiFaceRenderer(62, 72, false, 1.1f));
		_Face.ChangeAppearance(_Mode.GameID, _Mode.Appearance);
		// The part names come from the female or male list, by the gender value.
		string[] parts = AutoLocalizeNumbers.Localize(_Mode.Appearance[QuarizaAssetProvider.TYPE_GENDER] == QuarizaAssetProvider.GENDER_FEMALE ? LocIdx.AppearanceStringsFemale : LocIdx.AppearanceStringsMale).AsArray();
		// One selector per appearance type from gender through beard. The type number is both the
		// selector's ID and its index into Appearance.
		for (int i = QuarizaAssetProvider.TYPE_GENDER; i <= QuarizaAssetProvider.TYPE_BEARD; i++)
		{
			// Without a localized part name, the row shows the type number.
			string part = parts != null && parts.Length > i ? parts[i] : i.ToString();
			UiCtors.CreateHorizSelector(_MainFrame, i, 90, 30 + i * 22, 160, 16, Appearance_OnPrevious, Appearance_OnNext, true, Html.Build(Html.Center, Html.SpanDefault111, part, " ", _Mode.Appearance[i]));
		}
	}

	private void Appearance_OnPrevious(AControl c)
	{
		// The provider picks the previous value for this type. Rebuilding the page redraws the
		// face with it.
		_Mode.Appearance[c.ID] = Assets.GetPrevious(c.ID, _Mode.Appearance[c.ID]);
		ShowPage(ECharacterPage.Appearance);
	}

	private void Appearance_OnNext(AControl c)
	{
		_Mode.Appearance[c.ID] = Assets.GetNext(c.ID, _Mode.Appearance[c.ID]);
		ShowPage(ECharacterPage.Appearance);
	}

	#endregion

	#region Spells and skills

	private int PointsLeft(bool isSpell) => isSpell ? _Mode.SpellPoints - _Mode.SpellPointsSpent : _Mode.SkillPoints - _Mode.SkillPointsSpent;

	private void CreatePointsPage(List<PointAllocation> list, bool isSpell)
	{
		AddLine(8, 30, 300, Html.Build("Points to spend: ", PointsLeft(isSpell)));
		string[] descriptions = AutoLocalizeNumbers.Localize(isSpell ? QuestStringType.Magic : QuestStringType.Skills).AsArray();
		for (int i = 0; i < list.Count; i++)
		{
			PointAllocation d = list[i];
			int y = 50 + i * 20;
			Label level = UiCtors.CreateLabelFramedWithLessMoreBtns(_MainFrame, 8, y, 50, 14, 3, true, 16, 2, isSpell ? i : -1 - i, Points_OnLess, Points_OnMore);
			level.Caption = Html.Build(Html.Center, Html.SpanDefault111, d.Level + d.PtsAllocated);
			// Descriptions are indexed by the spell or skill index; without one the row shows the
			// index plus one.
			AddLine(110, y + 3, _MainFrame.Width - 120, descriptions != null && descriptions.Length > d.Index ? descriptions[d.Index] : (d.Index + 1).ToString());
		}
	}

	/// <summary>
	/// The buttons of a spell row carry its index in the spells, those of a skill row -1 less its
	/// index in the skills.
	/// </summary>
	private void Points_OnLess(AControl c, int x, int y, MouseButton btn) => ChangePoints(c.ID, -1);

	private void Points_OnMore(AControl c, int x, int y, MouseButton btn) => ChangePoints(c.ID, 1);

	private void ChangePoints(int id, int step)
	{
		bool isSpell = id >= 0;
		// Reverses the encoding: ID -3 gives skill index 2.
		PointAllocation d = isSpell ? _Mode.Spells[id] : _Mode.Skills[-1 - id];
		// Example: level 10 with 2 allocated reaches MaxSkillLevel 12, so More does nothing even
		// with points left.
		if ((step < 0 && d.PtsAllocated > 0) || (step > 0 && PointsLeft(isSpell) > 0 && d.Level + d.PtsAllocated < MaxSkillLevel))
		{
			d.PtsAllocated = (byte)(d.PtsAllocated + step);
			if (isSpell)
			{
				_Mode.SpellPointsSpent += step;
			}
			else
			{
				_Mode.SkillPointsSpent += step;
			}
		}
		ShowPage(isSpell ? ECharacterPage.Spells : ECharacterPage.Skills);
	}

	#endregion

	#region Items

	private void CreateBuyPage()
	{
		GenericItem vendor = (_Mode as ModeEditChar)?.VendorContainer;
		int y = 30;
		if (vendor == null)
		{
			AddLine(8, y, 300, AutoLocalizeNumbers.Localize(LocIdx.NoData));
			return;
		}
		foreach (GenericItem item in vendor.GetItemsAll())
		{
			// Empty slots and wares the vendor will not sell are skipped, so rows stay packed 18
			// apart.
			if (item == null || !item.CanBuy)
			{
				continue;
			}
			// Copied so each Buy button's lambda buys its own ware.
			GenericItem bought = item;
			AddLine(8, y + 3, 200, item.Name);
			AddLine(210, y + 3, 60, Html.Build(item.BuyAt, " gold"));
			UiCtors.CreateButton_SimpleGrey(_MainFrame, 280, y, 60, 14, "Buy", c => _BuyItem(Serial.Zero, bought.Serial));
			y += 18;
		}
	}

	private void CreateSellPage()
	{
		GenericPlayer player = _Mode.GetPlayer();
		int y = 30;
		// Walks every inventory slot; a null player leaves the page empty.
		for (int slot = (int)EItemSlot.InventorySheet0; player != null && slot <= (int)EItemSlot.InventoryFinal; slot++)
		{
			GenericItem item = player.GetItem(slot);
			if (item == null || !item.CanSell)
			{
				continue;
			}
			// The same serial keys _SellRows and is passed to _SellItem, so
			// RemoveItemFromSellTable finds the row the mode sold.
			int serial = (int)item.Serial;
			_SellRows[serial] = new List<AControl>
			{
				AddLine(8, y + 3, 200, item.Name),
				AddLine(210, y + 3, 60, Html.Build(item.SaleValue, " gold")),
				UiCtors.CreateButton_SimpleGrey(_MainFrame, 280, y, 60, 14, "Sell", c => _SellItem(serial)),
			};
			y += 18;
		}
	}

	private void CreateBankPage()
	{
		// Only a YsPlayer has equipment and a bank here; otherwise the page shows just its title.
		YsPlayer player = _Mode.GetPlayer() as YsPlayer;
		if (player == null)
		{
			return;
		}
		_MainFrame.ChildAdd(4, 24, new UiEquipment(player, null, Colors.InventoryBlue));
		_MainFrame.ChildAdd(180, 24, UiInventory.CreateInventorySlots(player, (int)EItemSlot.InventorySheet0, 20, 5, true));
		// The bank's slots go below the inventory, placed from the last child's bottom.
		if (player.GetItem((int)EItemSlot.Bank) is GenericItem bank && bank.IsContainer)
		{
			AddLine(180, _MainFrame.ChildLast.Bottom + 6, 170, "Bank");
			_MainFrame.ChildAdd(180, _MainFrame.ChildLast.Bottom + 4, UiInventory.CreateInventorySlots(bank, 0, bank.ItemSlotCount, 5, true));
		}
		if (_BankExpandCost >= 0)
		{
			UiCtors.CreateButton_SimpleGrey(_MainFrame, 180, _MainFrame.Height - 22, 170, 16, Html.Build("Expand the bank: ", _BankExpandCost, " gold"), BtnExpandBank_OnClick);
		}
	}

	private void BtnExpandBank_OnClick(AControl c)
	{
		// Only sends the request; the button stays until the mode calls ShowExpandBankButton.
		CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgBankExpandRequest(true));
	}

	#endregion

	private void BtnDone_OnClick(AControl c)
	{
		// The Identity page may still be open with unsaved typing, so it is saved before the
		// check.
		KeepTypedText();
		if (!ClientSideCharacterSanity.VerifyIdentity(_Mode.IdentityName, _Mode.IdentityEpithet, _Mode.IdentityRace, _Mode.IdentityClass, _Mode.IdentityAlignment, out string errorMessage))
		{
			ShowError(errorMessage);
			return;
		}
		_ClickDone();
	}
}
