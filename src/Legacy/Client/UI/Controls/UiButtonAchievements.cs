/*
 * The dungeon's achievements button: a UiButton that shows the achievements icon (the
 * "achievement-button" picture of the UI texture) in its middle.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class UiButtonAchievements : UiButton
	{
		internal UiButtonAchievements(int width, int height, string caption, ControlEventHandler onClick)
			: base(width, height, caption, onClick)
		{
		}

		internal override void Initialize()
		{
			base.Initialize();
			IBelriraTexture icon = BelriraTexture.FromFile("Common\\Textures\\ui.png").GetNamedLocalTexture("achievement-button");
			ChildAdd((Width - icon.LocalWidth) / 2, (Height - icon.LocalHeight) / 2, new Icon(icon) { AlwaysDrawAsAlpha = true });
		}
	}
}
