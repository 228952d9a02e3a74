/*
 * Keeps a small speed-run clock near the top center of the screen. An icon opens the speed-run
 * data window, and a label shows the elapsed run time. The clock stays through interface resets.
 * It removes itself on disconnect, on logout to the gallery, or once the client state is missing
 * or no longer speed-run eligible for single or multiplayer. Disposing also turns the
 * ShowSpeedRunClock setting off.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Windows;

namespace BELRIRA.Legacy.Client.UI.Controls;

internal class UiTimerIcon : AControl {

    private Label _LabelPlayedTime;

    private double _LastUpdatedTime;

    internal UiTimerIcon() { this.Layer = UILayer.Top;this.WillRemainWhenUserInterfaceIsReset = true; }
    public override int Width => 16;

    public override int Height => 16;

    private void
        EventSink_Disconnect(bool isPlannedDisconnect, DisconnectReason reason) {
        this.Dispose();
    }

    private void EventSink_Logout() { this.Dispose(); }

    internal override void Initialize() {
        base.Initialize();
        _ = this.ChildAdd(
            new IconInput(
                BelriraTexture.FromFile("Common\\Textures\\ui.png")
                    .GetNamedLocalTexture("timer"), c => UiWindowSpeedRunData.Show(null, Settings.IsHiResMode)).SetTextures(
                BelriraTexture.FromFile("Common\\Textures\\ui.png")
                    .GetNamedLocalTexture("timer-over")));
        this._LabelPlayedTime =
            this.ChildAdd(17, 4, new Label(80, 12, string.Empty));
        EventSink.Disconnect += this.EventSink_Disconnect;
        EventSink.LogoutToGallery += this.EventSink_Logout;
    }

    internal override void Dispose() {
        Settings.ShowSpeedRunClock = false;
        EventSink.Disconnect -= this.EventSink_Disconnect;
        EventSink.LogoutToGallery -= this.EventSink_Logout;
        base.Dispose();
    }

    internal override void Update(double totalSeconds, double frameSeconds) {
        // Recomputed every frame so the clock follows changes in interface width. Subtracting 60
        // before halving puts the left edge 30 pixels left of center, for example at 200 for a
        // 460-wide interface.
        this.Position =
            new Point((UserInterface.Width - 60) / 2, 1);
        base.Update(totalSeconds, frameSeconds);
        ClientState state = CoreBusServices.Get<ClientState>(false);
        // Eligibility is checked every frame, so losing it in both modes removes the clock on the
        // next update.
        if(state is null
            || (!state.IsSpeedRunEligibleSP && !state.IsSpeedRunEligibleMP)) {
            this.Dispose();
            return;
        }
        // Rebuilds the text at most about ten times a second. _LastUpdatedTime starts at zero, so
        // the first refresh comes once totalSeconds passes 0.1.
        if(this._LastUpdatedTime + 0.1f < totalSeconds) {
            this._LastUpdatedTime = totalSeconds;
            TimeSpan time = state.SpeedRunTime;
            // A run of a day or more gets a day prefix, for example "1 days, 2:03:04". A shorter
            // run shows only "2:03:04".
            if(time.Days > 0) {
                this._LabelPlayedTime.Caption =
                    Html.Build(
                        Html.SpanNewDefault("eee", true),
                        $"{time.Days} days, {time.Hours:0}:{time.Minutes:00}:{time.Seconds:00}");
            }else {
                this._LabelPlayedTime.Caption =
                    Html.Build(
                        Html.SpanNewDefault("eee", true),
                        $"{time.Hours:0}:{time.Minutes:00}:{time.Seconds:00}");
            }
        }
    }
}
