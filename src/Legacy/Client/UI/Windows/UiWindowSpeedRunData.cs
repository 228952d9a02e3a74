/*
 * Shows a modal, centred window that reports speed-run eligibility and the elapsed run time. Show
 * adds it to the UserInterface service. The constructor fixes its size from the hi-res flag, and
 * Initialize plays the open sound, centres the window and builds its controls, after which Update
 * keeps the time label current. Disposing it, for example through the close button, plays the
 * close sound and passes the window to the onClose callback. A checkbox, shown only when either
 * eligibility flag is set, adds or removes a UiTimerIcon on the root UI.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowSpeedRunData : Frame
    {
        internal static UiWindowSpeedRunData Show(Action<AControl> onClose, bool isHiRes)
        {
            return CoreBusServices.Get<UserInterface>().ChildAdd(new UiWindowSpeedRunData(onClose, isHiRes));
        }


        internal override bool HandlesMouseInput => true;


        /// <summary>
        /// Only the size is set here, 300 by 260 for hi-res and 280 by 168 otherwise; Initialize
        /// centres the window from these values.
        /// </summary>
        internal UiWindowSpeedRunData(Action<AControl> onClose, bool isHiRes)
            : base(0, 0, null, null)
        {
            _OnClose = onClose;
            _IsHiRes = isHiRes;
            if (_IsHiRes)
            {
                Width = 300;
                Height = 260;
            }
            else
            {
                Width = 280;
                Height = 168;
            }
            Layer = UILayer.Top;
            IsModal = true;
            BevelAmount = 129;

            HueEdge = Colors.UiNeutralShadow;
            HueFill = Colors.UiNeutralShadow;
        }

        internal override void Initialize()
        {
            base.Initialize();

            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Open);

            Position = new Point((UserInterface.Width - Width) / 2, (UserInterface.Height - Height) / 2);

            BuildControls();
        }

        /// <summary>
        /// The callback runs before base disposal, so it still receives a live window; a null
        /// callback is skipped.
        /// </summary>
        internal override void Dispose()
        {
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Close);

            _OnClose?.Invoke(this);
            base.Dispose();
        }

        /// <summary>
        /// While either eligibility flag is set, rewrites the time label at most once per 0.1
        /// seconds; _LastUpdatedTime starts at 0, so the first rewrite comes once totalSeconds
        /// passes 0.1. Otherwise the label keeps its empty text.
        /// </summary>
        internal override void Update(double totalSeconds, double frameSeconds)
        {
            base.Update(totalSeconds, frameSeconds);

            var state = CoreBusServices.Get<ClientState>();
            if (state.IsSpeedRunEligibleSP || state.IsSpeedRunEligibleMP)
            {
                if (_LastUpdatedTime + 0.1f < totalSeconds)
                {
                    _LastUpdatedTime = totalSeconds;
                    var time = state.SpeedRunTime;
                    _LabelPlayedTime.Caption = Html.Center + Html.SpanDefaultEeeOutline + AutoLocalizeNumbers.Localize(56, time.Days, time.Hours, time.Minutes, time.Seconds);
                }
            }
        }


        private readonly Action<AControl> _OnClose;
        private Label _LabelPlayedTime;
        private readonly bool _IsHiRes;
        private double _LastUpdatedTime;

        /// <summary>
        /// With no ClientState the window disposes itself instead of building. Rows stack downward
        /// from the top: the title at y 3, the time label at 15 and the state text at 28.
        /// </summary>
        private void BuildControls()
        {
            var state = CoreBusServices.Get<ClientState>();
            if (state == null)
            {
                Dispose();
                return;
            }

            ChildrenClear();

            int y = 0;
            ChildAdd(0, y += 3, new Label(Width, 12, Html.Center + Html.SpanDefaultEeeOutline + (string)AutoLocalizeNumbers.Localize(55), false) { DrawTextShadow = true });
            _LabelPlayedTime = ChildAdd(0, y += 12, new Label(Width, 10, string.Empty, false));
            ChildAdd(8, y += 10 + 3, new Label(Width - 16, 10, BuildSpeedRunningStateText(state), false) { DrawTextShadow = true });

            // Bottom-row controls are rowHeight tall; the close button sits 4 pixels in from the
            // right and bottom edges.
            int rowHeight = _IsHiRes ? 15 : 12;
            if (state.IsSpeedRunEligibleSP || state.IsSpeedRunEligibleMP)
            {
                ChildAdd(4, Height - 12, new Label(100, 10, (string)AutoLocalizeNumbers.Localize(54), true) { DrawTextShadow = true });
                // The checkbox sits just right of its label, raised 4 pixels, and starts from
                // Settings.ShowSpeedRunClock.
                ChildAdd(ChildLast.Right + 2, ChildLast.Y - 4, new UiCheckbox(28, rowHeight, Settings.ShowSpeedRunClock, (string)AutoLocalizeNumbers.Localize(51), (string)AutoLocalizeNumbers.Localize(52))).SubscribeToOnValueChanged(ChkShowClock_OnValueChanged);
            }

            UiCtors.CreateButton_Standard(this, Width - 82 - 4, Height - (rowHeight + 4), 82, rowHeight, (string)AutoLocalizeNumbers.Localize(53), Colors.UiNeutralShadowOffset, null, BtnClose_OnClick);
        }

        /// <summary>
        /// Saves the setting and keeps at most one UiTimerIcon: it adds one only when none is found
        /// and disposes the one found when the setting is turned off.
        /// </summary>
        private void ChkShowClock_OnValueChanged(Checkbox chk)
        {
            Settings.ShowSpeedRunClock = chk.Value;
            if (Settings.ShowSpeedRunClock)
            {
                if (UserInterface.GetControlByType(typeof(UiTimerIcon)) == null)
                {
                    UserInterface.ChildAdd(new UiTimerIcon());
                }
            }
            else
            {
                UserInterface.GetControlByType(typeof(UiTimerIcon))?.Dispose();
            }
        }

        /// <summary>
        /// Appends, after the default span prefix, one single-player string and one multiplayer
        /// string chosen by the matching eligibility flags, then two fixed strings.
        /// </summary>
        private string BuildSpeedRunningStateText(ClientState state)
        {
            StringBuilder sb = new StringBuilder(Html.SpanDefaultEee);
            if (state.IsSpeedRunEligibleSP)
            {
                sb.Append((string)AutoLocalizeNumbers.Localize(45));
            }
            else
            {
                sb.Append((string)AutoLocalizeNumbers.Localize(46));
            }
            if (state.IsSpeedRunEligibleMP)
            {
                sb.Append((string)AutoLocalizeNumbers.Localize(47));
            }
            else
            {
                sb.Append((string)AutoLocalizeNumbers.Localize(48));
            }

            sb.Append((string)Localized.Get(49, true));
            sb.Append((string)Localized.Get(50, true));
            return sb.ToString();
        }

        private void BtnClose_OnClick(AControl c)
        {
            Dispose();
        }
    }
}
