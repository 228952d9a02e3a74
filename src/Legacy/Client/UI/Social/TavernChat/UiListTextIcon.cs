/*
 * The small picture shown before a name in the tavern's player list: the icon of the game the
 * player is in, from the UI texture ("icon-game-" and the game's ID). One icon is made per game
 * and shared.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Text;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Client.UI.Social.TavernChat
{
	internal class UiListTextIcon : RenderedTextListIcon
	{
		private static readonly Dictionary<int, UiListTextIcon> _ByGameID = new Dictionary<int, UiListTextIcon>();

		private UiListTextIcon(IBelriraTexture texture)
			: base(new Point(texture.LocalWidth, texture.LocalHeight), texture, texture.LocalUV)
		{
		}

		internal static UiListTextIcon GetIconByGameID(GenericPlayer player)
		{
			lock (_ByGameID)
			{
				if (!_ByGameID.TryGetValue(player.GameID, out UiListTextIcon icon))
				{
					icon = new UiListTextIcon(BelriraTexture.FromFile("Common\\Textures\\ui.png").GetNamedLocalTexture("icon-game-" + player.GameID));
					_ByGameID[player.GameID] = icon;
				}
				return icon;
			}
		}
	}
}
