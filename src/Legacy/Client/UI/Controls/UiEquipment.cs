/*
 * Builds a 172 by 218 window that shows a player's seven stat totals next to a gendered body image
 * and seven equipment slots. The constructor lays out the background, title, close button, stat
 * rows and slot grid, then fills the stat captions once. Two paths refresh the captions through
 * UpdateLabels: the slot grid's update callback, and the global mobile-updated event. Initialize
 * subscribes to that event and Dispose unsubscribes. Dispose also plays the close sound and then
 * calls the optional close callback with this window.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Controls;

internal class UiEquipment : Frame {
    private readonly YsPlayer _Player;
    private readonly Action<AControl> _OnClose;
    private readonly bool _Sounds;
    /// <summary>
    /// Holds one value label per stat, indexed 0 to 6. The order matches the tooltip IDs given to
    /// AddStatLabel and the captions written by UpdateLabels, and the array must be filled before
    /// UpdateLabels runs.
    /// </summary>
    private readonly Label[] _LblStats;

    internal UiEquipment(
        YsPlayer player,
        Action<AControl> onClose = null,
        Color? colorFill = default)
        : base(172, 218) {
        this.Layer = UILayer.OverDefault;
        // A null colorFill keeps the frame's own hues, so the edge and fill change only when a
        // color is given.
        this.HueEdge = colorFill ?? this.HueEdge;
        this.HueFill = colorFill ?? this.HueFill;
        this.BevelAmount = 129;
        this._Player = player;
        this._OnClose = onClose;
        // _Sounds is set only here and always to true, so the open and close sounds in Initialize
        // and Dispose always play.
        this._Sounds = true;
        _ = this.ChildAdd(
            0,
            0,
            new Icon(BelriraTexture.FromFile(
                "Common/Textures/DungeonUI/win-172-218.png")));
        _ = this.ChildAdd(
            0,
            4,
            new Label(this.Width, 12,
                    "<center><font style='font: large; color: #ddd;'>"
                    + "Equipment")
                .SetDrawTextShadow());
        IBelriraTexture texs = BelriraTexture.FromFile("Common/Textures/ui.png");
        _ = this.ChildAdd(
            this.Width - 13,
            2,
            new IconInput(
                    texs.GetNamedLocalTexture("btn-close"),
                    this.CloseButton_OnClick)
                .SetTextures(
                    texs.GetNamedLocalTexture("btn-close-up"),
                    texs.GetNamedLocalTexture("btn-close-dn"),
                    null));
        // Stats sit in two columns, the left at x 7 and the right at x 92, with rows 10 pixels
        // apart starting at y 22. For example, Max Health lands at (92, 32).
        int y = 22;
        this._LblStats = new Label[7];
        this.AddStatLabel(7, y, "Strength", null, 0, out this._LblStats[0]);
        this.AddStatLabel(
            7,
            y + 10,
            "Defense",
            null,
            1,
            out this._LblStats[1]);
        this.AddStatLabel(
            7,
            y + 20,
            "Agility",
            null,
            2,
            out this._LblStats[2]);
        this.AddStatLabel(
            7,
            y + 30,
            "Initiative",
            null,
            3,
            out this._LblStats[3]);
        this.AddStatLabel(
            92,
            y,
            "Dexterity",
            null,
            4,
            out this._LblStats[4]);
        this.AddStatLabel(
            92,
            y + 10,
            "Max Health",
            null,
            5,
            out this._LblStats[5]);
        this.AddStatLabel(
            92,
            y + 20,
            "Max Mana",
            null,
            6,
            out this._LblStats[6]);
        // Runs once every value label exists, so the first draw already shows the current totals
        // instead of empty captions.
        this.UpdateLabels();
        // An Appearance[0] of zero selects the "f" sub-texture of the equipment image, and any
        // other value selects "m".
        string gender = this._Player.Appearance[0] == 0
            ? "f"
            : "m";
        _ = this.ChildAdd(
            36,
            71,
            new Icon(
                BelriraTexture.FromFile(
                        "Common/Textures/DungeonUI/equip.png")
                    .GetNamedLocalTexture(gender)));
        // The slot grid is built for this player at (4, 86). EquipmentOnUpdate is handed in so
        // that a slot change recomputes the stat captions, and EquipPositions supplies the offset
        // of each slot inside the grid.
        _ = this.ChildAdd(
            4,
            86,
            UiInventory.CreateInventorySlots(
                player,
                0,
                7,
                7,
                true,
                this.EquipmentOnUpdate,
                72,
                this.EquipPositions));
    }

    /// <summary>
    /// Gives seven slot offsets: two columns at x 19 and 118 over three rows 33 apart, plus one
    /// slot at (68, 94). Each read creates a new array.
    /// </summary>
    private Point[] EquipPositions =>
        new Point[] {
            new Point(19, 0), new Point(118, 0), new Point(19, 33),
            new Point(118, 33), new Point(19, 66), new Point(118, 66),
            new Point(68, 94)
        };

    /// <summary>
    /// Adds two overlapping 74 by 12 labels at the same point. The left-aligned name label carries
    /// the stat ID and the hover tooltip, and the right-aligned value label is returned through
    /// lblValue.
    /// </summary>
    private void AddStatLabel(
        int x,
        int y,
        string label,
        string value,
        int statID,
        out Label lblValue) {
        _ = this.ChildAdd(
            x,
            y,
            new Label(
                74,
                12,
                "<left style='color: #eee; font: olddefault'>" + label
                + "</left>").SetDrawTextShadow());
        // ChildLast is the name label just added. Its ID becomes the index into the localized
        // Stats string table read by LblStat_OnMouseOver, and mouse input must be on for the
        // tooltip to fire.
        this.ChildLast.ID = statID;
        this.ChildLast.HandlesMouseInput = true;
        _ = this.ChildLast.SetTooltipHandlerOnMouseOver(this
            .LblStat_OnMouseOver);
        // A null or empty value gives an empty right-aligned caption. Each call in the constructor
        // passes null, so the value stays empty until UpdateLabels fills it.
        lblValue = this.ChildAdd(
                x,
                y,
                new Label(
                        74,
                        12,
                        "<right style='color: #eee; font: olddefault'>" +
                        (string.IsNullOrEmpty(value)
                            ? string.Empty
                            : value) + "</right>")
                    .SetDrawTextShadow());
    }

    /// <summary>
    /// Looks up the hovered label's ID in the localized Stats strings and shows that text as a
    /// small tooltip placed at the label's bottom edge.
    /// </summary>
    private AControl LblStat_OnMouseOver(AControl c, int x, int y) {
        return UiWindowToolTip.Show(
            "<span style='font: small; color: #eee;'>" +
            AutoLocalizeNumbers.Localize(QuestStringType.Stats)[c.ID],
            c.ScreenX,
            c.ScreenX,
            c.ScreenY + c.Height);
    }

    internal override void Initialize() {
        if(this._Sounds) {
            CoreBusServices.Get<AudioService>()
                .PlaySoundEffect(ELegacySound.UI_Box_Open);
        }
        // Subscribing here pairs with the unsubscribe in Dispose, so a disposed window stops
        // receiving player updates.
        EventSink.OnMobileUpdated += this.EventSink_OnMobileUpdated;
        base.Initialize();
    }

    internal override void Dispose() {
        if(this._Sounds) {
            CoreBusServices.Get<AudioService>()
                .PlaySoundEffect(ELegacySound.UI_Box_Close);
        }
        EventSink.OnMobileUpdated -= this.EventSink_OnMobileUpdated;
        base.Dispose();
        // The close callback runs last, after base disposal, so the owner receives a window that
        // is already torn down.
        this._OnClose?.Invoke(this);
    }

    private void
        EventSink_OnMobileUpdated(GenericPlayer player) {
        // Updates for other mobiles are ignored. If both players are null, the null serials
        // compare equal and UpdateLabels runs, where its null check makes the call do nothing.
        if(player?.Serial == this._Player?.Serial) {
            this.UpdateLabels();
        }
    }

    private void EquipmentOnUpdate() { this.UpdateLabels(); }

    private void UpdateLabels() {
        YsPlayer player = this._Player;
        // With no player, each caption keeps its previous text.
        if(player != null) {
            this._LblStats[0].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.StrengthTotal}</right>";
            this._LblStats[1].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.DefenseTotal}</right>";
            this._LblStats[2].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.AgilityTotal}</right>";
            this._LblStats[3].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.InitiativeTotal}</right>";
            this._LblStats[4].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.DexterityTotal}</right>";
            this._LblStats[5].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.HealthMax}</right>";
            this._LblStats[6].Caption =
                $"<right style='color: #eee; font: olddefault'>{player.ManaMax}</right>";
        }
    }

    private void CloseButton_OnClick(AControl _) { this.Dispose(); }
}
