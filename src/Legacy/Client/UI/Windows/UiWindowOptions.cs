/*
 * A modal options window clears and rebuilds its own children to move between the options page and
 * three sub-pages: keyboard shortcuts, manual and chat mode. The volume sliders write their
 * settings as soon as they move. The scale slider only stages a value in _TemporaryScaleValue,
 * which the Close button applies. The soundtrack checkbox is compared with the setting when the
 * window is disposed. Each sub-page's back button calls BuildPage_Options, which rebuilds the
 * controls from the current settings.
 */
#region Using Statements

using System;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Diagnostics;
using BELRIRA.Core.Display;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Controls.Stacks;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Social;

#endregion

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowOptions : Frame
    {
        /// <summary>
        /// Receives this window when it is disposed.
        /// </summary>
        private readonly Action<AControl> _OnClose;

        private Checkbox _ChkUseNewSoundtrack;
        private Label _LblMusic, _LblSfx, _LblScaleFactor;
        /// <summary>
        /// Scale value staged by the slider; it stays 0 when the options page was built in full
        /// screen, and the Close handler treats 0 as no change.
        /// </summary>
        private float _TemporaryScaleValue;
        /// <summary>
        /// Set only while the chat mode page is shown; BtnMoveMode_OnClick reads it and then clears
        /// it.
        /// </summary>
        private Checkbox _CheckMoveMode;



        /// <summary>
        /// Creates a window and adds it to the UserInterface service as a child.
        /// </summary>
        internal static void Show(Action<AControl> onClose = null) => CoreBusServices.Get<UserInterface>(true).ChildAdd(new UiWindowOptions(onClose));



        internal UiWindowOptions(Action<AControl> onClose)
            : base(260, 160)
        {
            Layer = UILayer.Top;
            _OnClose = onClose;

            IsModal = true;

            BevelAmount = 129;

            HueEdge = Colors.UiNeutralShadow;
            HueFill = Colors.UiNeutralShadow;
        }

        internal override bool HandlesMouseInput => true;
        internal override bool DrawShadow => true;
        internal override bool DimBehind => true;



        internal override void Initialize()
        {
            base.Initialize();
            Position = new Point((UserInterface.Width - Width) / 2, (UserInterface.Height - Height) / 2);
            // The page is built after centring, once base initialization has run.
            BuildPage_Options();
        }

        internal override void Dispose()
        {
            // When the checkbox differs from the stored setting, the new value is saved and the
            // current music is stopped.
            if (_ChkUseNewSoundtrack?.Value != Settings.UseNewSoundtrack)
            {
                Settings.UseNewSoundtrack = _ChkUseNewSoundtrack.Value;
                CoreBusServices.Get<AudioService>().StopMusic();
            }

            _OnClose?.Invoke(this);
            base.Dispose();
        }

        private void BuildPage_Options()
        {
            // Clears first so that coming back from a sub-page does not stack a second copy of the
            // controls.
            ChildrenClear();

            // root
            AControl root = ChildAdd(new VStack(Width, Height, 5));

            // Title
            root.ChildAdd(new Label(Width, 12, Html.Build(Html.Center, Html.SpanLargeDdd, 163.AsLocString())) { DrawTextShadow = true });

            // Setup a toplevel splitter for Left and Right Columns
            HStack hStack = root.ChildAdd(new StackSpacer()).AsHStack(4);
            AControl leftColumn = hStack.ChildAdd(new StackSpacer()).AsVStack(1);
            AControl rightColumn = hStack.ChildAdd(new StackSpacer()).AsVStack(2);

            // Bottom center: close button
            root.CreateButton_Standard((Width - 82) / 2, Height - 20, 82, 15, 53.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnClose_OnClick);

            // Left Column: Music volume slider
            _LblMusic = CreateSliderWithLabel(leftColumn, MusicSlider_ValueChanged, 6, 16, 100, 29, Settings.MusicVolume, originalMusicCheckboxOnToggle: ChkOriginalMusic_OnClick);
            // The label is created with empty text, so this call fills its caption; it also writes
            // the current volume back to the setting unchanged.
            MusicSlider_ValueChanged(null, Settings.MusicVolume);

            // Left Column: Sound Fx Volume
            _LblSfx = CreateSliderWithLabel(leftColumn, SfxSlider_ValueChanged, 6, 58, 100, 29, Settings.SoundEffectsVolume);
            SfxSlider_ValueChanged(null, Settings.SoundEffectsVolume);

            // Left Column: Scaler factor
            if (!Settings.IsFullScreen)
            {
                _TemporaryScaleValue = Settings.ScaleFactor;
                // The slider works in tenths above the minimum scale: for a minimum of 1.0 and a
                // maximum of 3.0 it runs from 0 to 20.
                _LblScaleFactor = CreateSliderWithLabel(leftColumn, ScaleSlider_ValueChanged, 6, 88, 100, 29, GetScaleSliderValueFromScaleSetting(_TemporaryScaleValue),
                    GetScaleSliderValueFromScaleSetting(ResolutionOutput.ScaleFactorMin), GetScaleSliderValueFromScaleSetting(ResolutionOutput.ScaleFactorMax));
                ScaleSlider_ValueChanged(null, GetScaleSliderValueFromScaleSetting(_TemporaryScaleValue));
            }

            // Right Column: Disconnect
            if (CoreBusServices.Get<ClientPacketHandlers>(false)?.IsConnected ?? false)
            {
                rightColumn.CreateButton_Standard(0, 0, 108, 17, 164.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnLogOut_OnClick);
            }

            // Right Column: Keyboard Shortcuts
            rightColumn.CreateButton_Standard(0, 0, 108, 17, 165.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnKeyboardShortcuts_OnClick);

            // Right Column: Manual
            rightColumn.CreateButton_Standard(0, 0, 108, 17, 162.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnManual_OnClick);

            // Right Column: Chat Mode
            rightColumn.CreateButton_Standard(0, 0, 108, 17, 166.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnChatMode_OnClick);
        }

        /// <summary>
        /// Builds a bevelled frame in parent holding an empty caption label with a slider under it,
        /// and returns the label so the slider's handler can set its text. When a toggle callback
        /// is passed, the frame is 12 pixels taller and also gets the soundtrack checkbox, stored
        /// in _ChkUseNewSoundtrack.
        /// </summary>
        private Label CreateSliderWithLabel(AControl parent, Action<AControl, int> onSliderChange, int x, int y, int w, int h, int value, int minValue = 0, int maxValue = 100, Action originalMusicCheckboxOnToggle = null)
        {
            if (originalMusicCheckboxOnToggle != null)
            {
                h += 12;
            }

            Frame frame = parent.CreateFrameBevel(x, y, w, h, HueFill, HueFill, -1);

            Label lbl = frame.ChildAdd(4, 4, new Label(frame.Width - 8, 10, string.Empty) { DrawTextShadow = true });
            // ChildLast is still the label here, so the slider sits 10 pixels below it and its
            // change event goes to the caller's handler.
            frame.ChildAdd(frame.ChildLast.X, frame.ChildLast.Y + 10, new HSlider(frame.Width - 9, 10, minValue, maxValue, value)).ValueChangedEvent += onSliderChange;

            if (originalMusicCheckboxOnToggle != null)
            {
                frame.ChildAdd(4, frame.ChildLast.Y + 14, new Label(frame.Width - 8, 10, 171.AsLocString(), true) { DrawTextShadow = true });
                // Placed 2 pixels right of the label just added and 2 pixels higher, to line up
                // with its text.
                _ChkUseNewSoundtrack = frame.ChildAdd(frame.ChildLast.X + frame.ChildLast.Width + 2, frame.ChildLast.Y - 2, new UiCheckbox(28, 13, Settings.UseNewSoundtrack, 172.AsLocString(), 173.AsLocString()));
            }

            return lbl;
        }

        /// <summary>
        /// Rounds to one decimal and converts to tenths above the minimum: a minimum of 0.5 and a
        /// setting of 1.26 give 13 - 5 = 8.
        /// </summary>
        private int GetScaleSliderValueFromScaleSetting(float settingValue)
        {
            int valueMin = (int)(Math.Round(ResolutionOutput.ScaleFactorMin, 1) * 10);
            int value = (int)(Math.Round(settingValue, 1) * 10) - valueMin;

            return value;
        }

        private void MusicSlider_ValueChanged(AControl slider, int value)
        {
            Settings.MusicVolume = value;
            _LblMusic.Caption = Html.Build(Html.SpanDefaultEee, 174.AsLocString(), Settings.MusicVolume);
        }

        private void SfxSlider_ValueChanged(AControl slider, int value)
        {
            Settings.SoundEffectsVolume = value;
            _LblSfx.Caption = Html.Build(Html.SpanDefaultEee, 175.AsLocString(), Settings.SoundEffectsVolume);
        }

        private void ScaleSlider_ValueChanged(AControl slider, int value)
        {
            // Reverses GetScaleSliderValueFromScaleSetting: a value of 8 with a minimum of 0.5
            // gives (8 + 5) / 10 = 1.3.
            int valueMin = (int)(Math.Round(ResolutionOutput.ScaleFactorMin, 1) * 10);
            float newValue = (value + valueMin) / 10f;

            // Only staged here; BtnClose_OnClick decides whether to apply it.
            _TemporaryScaleValue = newValue;
            _LblScaleFactor.Caption = Html.Build(Html.SpanDefaultEee, 176.AsLocString(), newValue.ToString("0.0"), "x");
        }

        private void BtnClose_OnClick(AControl c)
        {
            // Applies the scale only in windowed mode, when a value was staged and it differs
            // exactly from the current setting; SetWindowed then applies the new window size.
            if (!Settings.IsFullScreen && _TemporaryScaleValue != 0 && _TemporaryScaleValue != Settings.ScaleFactor)
            {
                Settings.ScaleFactor = _TemporaryScaleValue;
                ResolutionOutput.SetWindowed();
            }
            Dispose();
        }

        private void BtnLogOut_OnClick(AControl c)
        {
            // Disconnects before closing.
            CoreBusServices.Get<ClientPacketHandlers>()?.Disconnect(DisconnectReason.ClientDisconnectOK);
            Dispose();
        }

        private void BtnResetHelp_OnClick(AControl c)
            => Settings.HelpPrompts = 0;

        private void BtnKeyboardShortcuts_OnClick(AControl c)
            => BuildPage_KeyboardShortcuts();

        private void BtnManual_OnClick(AControl c)
            => BuildPage_Manual();

        private void BtnChatMode_OnClick(AControl c)
            => BuildPage_ChatMode();

        private void BtnComplain_OnClick(AControl c) { }

        private void ChkOriginalMusic_OnClick() { }

        private void BuildPage_KeyboardShortcuts()
        {
            ChildrenClear();

            ChildAdd(0, 5, new Label(Width, 12, Html.Build(Html.Center, Html.SpanLargeDdd, 165.AsLocString())) { DrawTextShadow = true});
            this.CreateButton_Standard(4, 3, 32, 13, 170.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnBack_OnClick);
            UiListText list = ChildAdd(4, 17, new UiListText(Width - 8, Height - 21, allowLock: false, edgeHue: null, shrinkForTabs: true));

            // Which localized text is listed depends on the current DungeonChatModal setting.
            string[] lines = Localized.Get(Settings.DungeonChatModal ? 9013 : 9014, true).AsArray();
            foreach (string line in lines)
                list.AddEntry(line, null, Html.StyleDefault);

            // Scrolls back to the top after the entries are filled in.
            list.Scroll.ScrollValue = 0;
        }

        private void BtnBack_OnClick(AControl c)
        {
            BuildPage_Options();
        }

        private void BuildPage_Manual()
        {
            ChildrenClear();

            ChildAdd(0, 5, new Label(Width, 12, Html.Build(Html.Center, Html.SpanLargeDdd, 162.AsLocString())) { DrawTextShadow = true });
            this.CreateButton_Standard(4, 3, 32, 13, 170.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnBack_OnClick);
            UiListText list = ChildAdd(4, 17, new UiListText(Width - 8, Height - 21, allowLock: false, edgeHue: null, shrinkForTabs: true));

            BuildPage_Manual_AddSection(list, 9010.AsLocString().AsArray(), false);
            BuildPage_Manual_AddSection(list, 9011.AsLocString().AsArray(), true);
            BuildPage_Manual_AddSection(list, 9012.AsLocString().AsArray(), true);

            list.Scroll.ScrollValue = 0;
        }

        /// <summary>
        /// The first line of text becomes a large heading and each later line an indented black
        /// entry, so text needs at least one element. addBreak puts a break before the heading to
        /// separate it from the section above.
        /// </summary>
        private void BuildPage_Manual_AddSection(UiListText list, string[] text, bool addBreak)
        {
            if (addBreak)
            {
                list.AddEntry(Html.Break);
            }
            list.AddEntry(Html.Build(Html.SpanLarge000, text[0]));
            for (int i = 1; i < text.Length; i++)
            {
                list.AddEntry(Html.Build(Html.Span(Color.Black, false, 20), text[i]));
            }
        }

        private void BuildPage_ChatMode()
        {
            ChildrenClear();

            ChildAdd(0, 5, new Label(Width, 12, Html.Build(Html.Center, Html.SpanLargeDdd, 166.AsLocString())) { DrawTextShadow = true });
            // Unlike the other pages, this back button goes through BtnMoveMode_OnClick, so the
            // checkbox choice is saved on the way back.
            this.CreateButton_Standard(4, 3, 32, 13, 170.AsLocString(), Colors.UiNeutralShadowOffset, onClick: BtnMoveMode_OnClick);

            // The localized lines are joined with HTML breaks into a single multi-line label.
            ChildAdd(7, 21, new Label(Width - 20, 10, string.Join(Html.Break, Localized.Get(9015, false).AsArray()), true) { DrawTextShadow = true });

            // Placed 7 pixels below the text above; the checkbox is then lined up to its right
            // through ChildLast.
            ChildAdd(7, ChildLast.Bottom + 7, new Label(160, 10, Html.Build(Html.SpanDefaultEee, 167.AsLocString()), true) { DrawTextShadow = true });
            _CheckMoveMode = ChildAdd(ChildLast.Right + 2, ChildLast.Y - 2, new UiCheckbox(96, 13, Settings.DungeonChatModal, 168.AsLocString(), 169.AsLocString()));
        }

        private void BtnMoveMode_OnClick(AControl c)
        {
            Settings.DungeonChatModal = _CheckMoveMode.Value;
            // The field is cleared before the rebuild removes the checkbox, so it never points at
            // a control that has been discarded.
            _CheckMoveMode = null;
            BuildPage_Options();
        }
    }
}
