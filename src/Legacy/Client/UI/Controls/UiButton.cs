/*
 * The game's button: a Button with the legacy looks the UI builders give it (a hover fill, a
 * text shadow, an open bottom edge when drawn as a tab) and a noise, a sound effect played when it
 * is clicked (UI_Button_Yes unless set; None for silence), through the audio service.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Text;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class UiButton : Button
	{
		internal bool DrawTextShadow { get; set; }
		internal bool DrawAsTab { get; set; }
		internal Color? HueOver { get; set; }
		internal ELegacySound Noise { get; set; } = ELegacySound.UI_Button_Yes;

		internal UiButton(int width, int height, string caption, ControlEventHandler onClick)
			: base(width, height, caption, onClick)
		{
		}

		protected override Color CurrentHueFill => IsMouseOver && HueOver.HasValue ? HueOver.Value : HueFill;

		protected override bool DrawBottomEdge => !DrawAsTab;

		protected override void MouseClick(int x, int y, MouseButton button)
		{
			if (button == MouseButton.Left && Noise != ELegacySound.None)
				CoreBusServices.Get<AudioService>()?.PlaySoundEffect(Noise);
		}

		protected override void DrawCaption(IUIDisplayBatch batch, RenderedText caption, Point at)
		{
			if (DrawTextShadow)
				caption.Draw(batch, new Point(at.X - 1, at.Y + 1), HueShadow);
			base.DrawCaption(batch, caption, at);
		}
	}
}
