/*
 * Builds a small fixed-size pop-up frame, layered above default controls, holding a trash tile
 * over a textured background with an optional 15-pixel title strip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core.Data.Entities;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Client.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiDungeonTrashPopUp : Frame
	{
		/// <summary>
		/// Always true here, so the frame is 40 by 55 and the trash tile sits 15 pixels lower,
		/// below the title.
		/// </summary>
		private static bool ShowTitle => true;

		internal UiDungeonTrashPopUp() : base(40, 40 + (UiDungeonTrashPopUp.ShowTitle ? 15 : 0))
		{
			this.Layer = UILayer.OverOverDefault;

			IBelriraTexture bkg = BelriraTexture.FromFile("Common/Textures/DungeonUI/win-40-55.png");
			if (!UiDungeonTrashPopUp.ShowTitle)
				bkg = bkg.GetLocalTexture(40, 40, new Vector4(0, 15, 40, 40));
			this.ChildAdd<Icon>(0, 0, new Icon(bkg));

			this.ChildAdd<AControl>(4, 4 + (ShowTitle ? 15 : 0), UiInventory.CreateTrashTile(true));

			if (UiDungeonTrashPopUp.ShowTitle)
				this.ChildAdd<Label>(0, 4, new Label(this.Width, 12, "<center><font style='font: large; color: #ddd;'>Trash").SetDrawTextShadow(true));
		}
	}
}
