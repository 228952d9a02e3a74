/*
 * Shows a paged help tip near the bottom left of the screen, once per help topic. Each topic is
 * one bit of Settings.HelpPrompts, and Show opens the tip only while that bit is clear. The first
 * string is the title, and the rest are pages numbered from 1. Dismissing on the last page sets
 * the bit so the tip does not return.
 */
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Social;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowHelpTip : Frame
    {
        private UiListText _TextList;
        private readonly int _HelpBitValue;
        private readonly string[] _Text;
        private int _Page;

        internal static void Show(int helpBitValue, string[] text)
        {
            var ui = CoreBusServices.Get<UserInterface>();
            ui.RemoveControl<UiWindowHelpTip>();

            // A tip already dismissed is not shown again, but any open tip was still removed
            // above.
            if ((Settings.HelpPrompts & helpBitValue) == 0)
            {
                // Placed 84 pixels above the bottom of the internal resolution, which fits the
                // 82-pixel height.
                ui.ChildAdd<UiWindowHelpTip>(2, ResolutionInternal.Current.Y - 84, new UiWindowHelpTip(helpBitValue, text));
            }
        }

        private UiWindowHelpTip(int helpBitValue, string[] text) : base(140, 82, null, null)
        {
            _HelpBitValue = helpBitValue;
            _Text = text;
            Layer = UILayer.Top;
            IsModal = true;
        }

        internal override void Initialize()
        {
            base.Initialize();

            HueEdge = Colors.InventoryBlue;
            HueFill = Colors.InventoryBlue;
            BevelAmount = 129;

            ChildAdd<Frame>(2, 2, new Frame(Width - 4, 10, null, null) { HueEdge = Colors.ClericBlueDark, HueFill = Colors.ClericBlueDark, BevelAmount = -1 });
            // Entry 0 is always the title; the page list below shows entries 1 onward.
            ChildAdd<Label>(4, 4, new Label(Width - 4, 8, _Text[0], true));

            ChildAdd<UiButton>(2, Height - 12, new UiButton(34, 9, "Prev", null) { HueFill = Colors.GreyMedium, HueEdge = Colors.GreyMedium, IsVisible = (System.Func<bool>)(() => _Page > 1), IsEnabled = (System.Func<bool>)(() => _Page > 1) })
                .SubscribeToMouseClickLMB(BtnPrev_MouseClick);

            // Next and Dismiss share one position, and their visibility conditions never hold
            // together. With 3 entries, page 1 shows Next and page 2 shows Dismiss.
            ChildAdd<UiButton>(Width - 36, Height - 12, new UiButton(34, 9, "Next", null) { HueFill = Colors.GreyMedium, HueEdge = Colors.GreyMedium, IsVisible = (System.Func<bool>)(() => _Page < _Text.Length - 1), IsEnabled = (System.Func<bool>)(() => _Page < _Text.Length - 1) })
                .SubscribeToMouseClickLMB(BtnNext_MouseClick);

            ChildAdd<UiButton>(Width - 36, Height - 12, new UiButton(34, 9, "Dismiss", null) { HueFill = Colors.ThiefRed, HueEdge = Colors.ThiefRed, IsVisible = (System.Func<bool>)(() => _Page == _Text.Length - 1), IsEnabled = (System.Func<bool>)(() => _Page == _Text.Length - 1) })
                .SubscribeToMouseClickLMB(BtnClose_MouseClick);

            _TextList = ChildAdd<UiListText>(2, 12, new UiListText(Width - 4, 57));
            _TextList.Scroll.ScrollDelta = 7;

            SetPage(1);
        }

        /// <summary>
        /// Clamps the page to the range 1 to Length - 1 and replaces the list contents with that
        /// page, scrolled to the top.
        /// </summary>
        private void SetPage(int value)
        {
            if (value < 1)
            {
                value = 1;
            }

            if (value >= _Text.Length)
            {
                value = _Text.Length - 1;
            }

            _Page = value;

            _TextList.ClearAll();
            _TextList.AddEntry(_Text[_Page]);
            _TextList.Scroll.ScrollValue = 0;
        }

        private void BtnPrev_MouseClick(AControl c)
        {
            SetPage(_Page - 1);
        }

        private void BtnNext_MouseClick(AControl c)
        {
            SetPage(_Page + 1);
        }

        private void BtnClose_MouseClick(AControl c)
        {
            // Setting the topic's bit here makes Show skip this topic from now on.
            Settings.HelpPrompts |= _HelpBitValue;
            Dispose();
        }

        internal override void Dispose()
        {
            base.Dispose();
        }
    }
}
