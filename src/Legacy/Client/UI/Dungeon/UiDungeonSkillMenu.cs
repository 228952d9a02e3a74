/*
 * Builds a menu of 24 skill or spell entries for the current player. The hi-res layout is 172 by
 * 218 with two columns of 12, and the low-res layout is 256 by 126 with three columns of 8. Each
 * learned entry becomes a button whose ID is its index. A left click raises a use request and a
 * right click raises a help request through EventSink.InvokeSkill, and a use of a usable entry
 * closes the menu. The click and tooltip handlers re-read the player's levels when the event
 * fires. Escape, the close button and a successful use all close the menu through Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Skills;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Dungeon;

using Controls = BELRIRA.Core.UI.Controls;

internal class UiDungeonSkillMenu : Frame {
    /// <summary>
    /// These are the isHelp values passed to EventSink.InvokeSkill: a left click maps to USE
    /// (false) and a right click to HELP (true).
    /// </summary>
    internal const bool USE = false;
    internal const bool HELP = true;
    private readonly QuarizaAssetProvider _Assets;
    private readonly bool _InCombat;
    private readonly bool _IsHiRes;
    private readonly bool _IsSpells;
    private readonly Action<AControl> _OnClose;

    internal UiDungeonSkillMenu(Action<AControl> onClose, bool isSpells, bool inCombat, bool isHiRes)
        : base(0, 0) {
        this.Layer = UILayer.OverDefault;
        this._IsHiRes = isHiRes;
        this._OnClose = onClose;
        this._IsSpells = isSpells;
        this._InCombat = inCombat;
        if(isHiRes) {
            this.Width = 172;
            this.Height = 218;
        }else {
            this.Width = 256;
            this.Height = 126;
        }
        this._Assets = CoreBusServices.Get<QuarizaAssetProvider>();
        if(this._IsHiRes) {
            _ = this.ChildAdd(
                0,
                0,
                new Controls.Icon(BelriraTexture.FromFile("Common/Textures/DungeonUI/win-172-218.png")));
            _ = this.ChildAdd(
                0,
                4,
                new Controls.Label(
                        this.Width,
                        12,
                        "<center><font style='font: large; color: #ddd;'>"
                        + (this._IsSpells ? "Spell Book" : "Skill Book"))
                    .SetDrawTextShadow());
        }else {
            this.BevelAmount = 129;
            this.HueEdge = Colors.SkillSheetBrown;
            this.HueFill = Colors.SkillSheetBrown;
            _ = this.ChildAdd(
                0,
                5,
                new Controls.Label(
                        this.Width,
                        12,
                        "<center><font style='font: large; color: #ddd;'>"
                        + (this._IsSpells
                            ? "SELECT SPELL TO CAST"
                            : "SELECT SKILL TO USE"))
                    .SetDrawTextShadow());
        }
        if(this._IsHiRes) {
            IBelriraTexture texs =
                BelriraTexture.FromFile("Common/Textures/ui.png");
            _ = this.ChildAdd(
                this.Width - 13,
                2,
                new Controls.IconInput(
                        texs.GetNamedLocalTexture("btn-close"),
                        this.CloseButton_OnClick)
                    .SetTextures(
                        texs.GetNamedLocalTexture("btn-close-up"),
                        texs.GetNamedLocalTexture("btn-close-dn"),
                        null));
        }else {
            _ = UiCtors.CreateButton_Standard(
                this,
                (this.Width - 82) / 2,
                this.Height - 14,
                82,
                10,
                "CLOSE",
                this.HueFill,
                onClick: this.CloseButton_OnClick);
        }
        // Without a YsPlayer, only the frame, title and close button are built, and no entry
        // buttons appear.
        if(
            CoreBusServices.Get<ClientState>().GetPlayer() is not YsPlayer
                player) {
            return;
        }
        // Both layouts use 82-pixel buttons. The height is 14 in hi-res and 10 otherwise.
        int btnWidth = this._IsHiRes ? 82 : 82;
        int btnHeight = this._IsHiRes ? 14 : 10;
        IBelriraTexture texture = BelriraTexture.FromFile(
            "Common/Textures/DungeonUI/btns-skills.png");
        for(int i = 0; i < 24; i++) {
            // Entries fill each column from top to bottom. In hi-res, i 13 lands in column 1, row
            // 1, at (87, 36). In low-res, i 13 lands in column 1, row 5, at (87, 76).
            int x = this._IsHiRes ? 3 + (i / 12 * 84) : 3 + (i / 8 * 84);
            int y = this._IsHiRes ? 20 + (i % 12 * 16) : 16 + (i % 8 * 12);
            // The level helpers are one-indexed, so zero or less means not learned. A positive
            // value is decremented before it is passed to the data objects.
            int level = this._IsSpells
                ? player.GetSpellLevelOneIndexed(i)
                : player.GetSkillLevelOneIndexed(i);
            if(this._IsHiRes) {
                _ = this.ChildAdd(
                    x,
                    y,
                    new Controls.Icon(texture.GetNamedLocalTexture("bg")));
            }
            // An unlearned entry gets only the background tile in hi-res, or a dark placeholder
            // frame in low-res, and no button or ID.
            if(level <= 0) {
                if(!this._IsHiRes) {
                    _ = this.ChildAdd(
                        x,
                        y,
                        new Frame(82, 10)
                        {
                            HueEdge = Colors.SkillSheetBrownDarker,
                            HueFill = Colors.SkillSheetBrownDark
                        });
                }
            }else {
                level--;
                string spellName;
                string spellCost;
                bool canExecute;
                if(this._IsSpells) {
                    QuarizaSpellData spell =
                        this._Assets.GetSpellData(i)
                            as QuarizaSpellData;
                    spellName = spell.Name ?? "";
                    spellCost = string.Format("{0}", spell.ManaCost(level));
                    _ = spell.UseType(level);
                    // canExecute depends on whether the menu was opened in combat and on the
                    // zero-based level. It only styles the button here, because the click handler
                    // computes it again.
                    canExecute = spell.CanUse(
                        this._InCombat,
                        level);
                }else {
                    ISkillData skill =
                        this._Assets.GetSkillData(i);
                    spellName = skill.Name ?? "";
                    // Skills have no cost, so the low-res label shows the one-based level. For
                    // example, a stored level of 3 is decremented to 2 and displayed as 3.
                    spellCost = string.Format("{0}", level + 1);
                    _ = skill.UseType(level);
                    canExecute = skill.CanUse(
                        this._InCombat,
                        level);
                }
                if(this._IsHiRes) {
                    _ = this.ChildAdd(
                            x,
                            y,
                            new Controls.IconInput(
                                    texture.GetNamedLocalTexture("up"))
                                .SubscribeToMouseClick(this
                                    .SkillBtn_OnClick)
                                .SetTooltipHandlerOnMouseOver(
                                    this.SkillBtn_CreateTooltipOnMouseOver));
                    // ID holds the index i, which the click and tooltip handlers use to look the
                    // entry up again.
                    this.ChildLast.IsEnabled = true;
                    this.ChildLast.ID = i;
                    // Only a usable entry gets hover and pressed textures, the pressed child
                    // offset, and its group color scaled by 1.1. An unusable entry keeps the plain
                    // up texture.
                    if(canExecute) {
                        (this.ChildLast as Controls.IconInput)
                            .SetTextures(
                                texture.GetNamedLocalTexture("over"),
                                texture.GetNamedLocalTexture("down"));
                        this.ChildLast.ChildrenOffsetOnMouseDown = 1;
                        (this.ChildLast as Controls.IconInput).Hue =
                            this.GetButtonColor(
                                    i,
                                    this._IsSpells,
                                    canExecute)
                                .MultiplyHue(1.1f);
                    }
                    // Hi-res text is dark on usable buttons and grey on unusable ones. The low-res
                    // branch reverses this, with light text for usable entries.
                    string whiteness = canExecute ? "111" : "666";
                    _ = this.ChildLast.ChildAdd(
                        0,
                        3,
                        new Controls.Label(
                            btnWidth,
                            10,
                            "<center><span style='color: #" + whiteness
                            + "; font: default'>" + spellName));
                }else {
                    string whiteness = canExecute ? "eee" : "111";
                    // Each low-res button shows the name and cost, such as "Name - 5", tinted by
                    // GetButtonColor for its index and usability.
                    _ = UiCtors.CreateButton_Standard(
                            this,
                            x,
                            y,
                            btnWidth,
                            btnHeight,
                            "<span style='color: #" + whiteness
                            + "; font: default'>" + spellName + " - "
                            + spellCost,
                            this.GetButtonColor(i, this._IsSpells, canExecute))
                        .SubscribeToMouseClick(this.SkillBtn_OnClick);
                    this.ChildLast.IsEnabled = true;
                    this.ChildLast.ID = i;
                }
            }
        }
    }

    internal override bool HandlesMouseInput => true;

    internal bool IsSpells => this._IsSpells;

    internal override void Initialize() {
        CoreBusServices.Get<AudioService>()
            .PlaySoundEffect(ELegacySound.UI_Sheet_Open);
        base.Initialize();
    }

    internal override void Update(double totalSeconds, double frameSeconds) {
        base.Update(totalSeconds, frameSeconds);
        // Escape closes the menu through the same Dispose path as the close button.
        if(CoreBusServices.Get<IInput>()
            .HandleKeyboardEvent(KeyboardEvent.Down, Keys.Escape)) {
            this.Dispose();
        }
    }

    internal override void Dispose() {
        // The early return keeps the close sound and the close callback from running again if
        // Dispose is called a second time.
        if(this.IsDisposed) {
            return;
        }
        CoreBusServices.Get<AudioService>()
            .PlaySoundEffect(ELegacySound.UI_Sheet_Close);
        this._OnClose?.Invoke(this);
        base.Dispose();
    }

    private void SkillBtn_OnClick(
        AControl c,
        int x,
        int y,
        MouseButton btn) {
        bool isHelp;
        // A left click requests use and a right click requests help. Any other mouse button is
        // ignored.
        if(btn == MouseButton.Left) {
            isHelp = USE;
        }else if(btn == MouseButton.Right) {
            isHelp = HELP;
        }else {
            return;
        }
        // canExecute starts false, so an entry that is no longer learned counts as not usable.
        bool canExecute = false;
        if(CoreBusServices.Get<ClientState>().GetPlayer()
            is not YsPlayer player) {
            // If the player is gone, the menu closes without raising any request.
            this.Dispose();
            return;
        }
        int level = this._IsSpells
            ? player.GetSpellLevelOneIndexed(c.ID)
            : player.GetSkillLevelOneIndexed(c.ID);
        if(level > 0) {
            level--;
            if(this._IsSpells) {
                canExecute =
                    (this._Assets.GetSpellData(c.ID)
                            as QuarizaSpellData)
                        .CanUse(this._InCombat, level);
            }else {
                canExecute =
                    this._Assets.GetSkillData(c.ID)
                        .CanUse(this._InCombat, level);
            }
        }
        // The request is raised even for an entry that cannot be used. The menu closes only after
        // a use request on a usable entry, and stays open after help or a failed use.
        EventSink.InvokeSkill(c.ID, this._IsSpells, isHelp);
        if(canExecute && isHelp == USE) {
            this.Dispose();
        }
    }

    private AControl SkillBtn_CreateTooltipOnMouseOver(
        AControl c,
        int x,
        int y) {
        if(CoreBusServices.Get<ClientState>().GetPlayer()
            is not YsPlayer player) {
            return null;
        }
        int level = this._IsSpells
            ? player.GetSpellLevelOneIndexed(c.ID)
            : player.GetSkillLevelOneIndexed(c.ID);
        string content = null;
        if(level > 0) {
            level--;
            if(this._IsSpells) {
                QuarizaSpellData spell =
                    this._Assets.GetSpellData(c.ID)
                        as QuarizaSpellData;
                // A spell tooltip shows the name and the one-based level, then the mana cost in
                // blue, then the localized Magic text picked by the spell's own Index rather than
                // the button ID.
                content = $"{spell.Name} Lvl. {level + 1}" + "<br/>"
                    + "<span style='font: small;'>" + "<span style='color: #88f;'>" + $"{spell.ManaCost(level)} Mana</span>" + "<br/>"
                    + AutoLocalizeNumbers.Localize(
                        QuestStringType.Magic)
                        [spell.Index];
            }else {
                ISkillData skill = this._Assets.GetSkillData(
                    c.ID);
                // A skill tooltip shows the name and the one-based level, followed by the
                // localized Skills text picked by the skill's Index.
                content = $"{skill.Name} Lvl. {level + 1}" + "<br/>"
                    + "<span style='font: small;'>"
                    + AutoLocalizeNumbers.Localize(QuestStringType.Skills)
                        [skill.Index];
            }
        }
        // Unlearned entries get no tooltip. A learned entry's tooltip is placed from the button's
        // right edge and top.
        return content == null
            ? null
            : UiWindowToolTip.Show(
                content,
                c.ScreenX + c.Width,
                this.ScreenX,
                c.ScreenY);
    }

    /// <summary>
    /// Colors entries in groups by index. Spells 0 to 11 are red, 12 to 15 green, and 16 and up
    /// blue. Skills form groups of four, from barbarian brown for 0 to 3 up to wizard purple for 20
    /// and above. isEnabled picks the bright or dark variant.
    /// </summary>
    private Color GetButtonColor(int i, bool isSpells, bool isEnabled) {
        if(isSpells) {
            if(i < 12) {
                return isEnabled
                    ? Colors.SkillRed
                    : Colors.SkillRedDark;
            }

            if(i < 16) {
                return isEnabled
                    ? Colors.SkillGreen
                    : Colors.SkillGreenDark;
            }

            return isEnabled
                ? Colors.SkillBlue
                : Colors.SkillBlueDark;
        }

        if(i < 4) {
            return isEnabled
                ? Colors.BarbarianBrown
                : Colors.BarbarianBrownDark;
        }

        if(i < 8) {
            return isEnabled
                ? Colors.KnightYellow
                : Colors.KnightYellowDark;
        }

        if(i < 12) {
            return isEnabled
                ? Colors.RangerGreen
                : Colors.RangerGreenDark;
        }

        if(i < 16) {
            return isEnabled
                ? Colors.ThiefRed
                : Colors.ThiefRedDark;
        }

        if(i < 20) {
            return isEnabled
                ? Colors.ClericBlue
                : Colors.ClericBlueDark;
        }

        return isEnabled
            ? Colors.WizardPurple
            : Colors.WizardPurpleDark;
    }

    private void CloseButton_OnClick(AControl _) {
        this.Dispose();
    }
}
