/*
 * The second game's street: the first game's street screen (UiViewStreetYs) over the second game's
 * art, which GameSafe.TexturePath and the second game's asset provider pick by game id. The click
 * areas and the offset of the animations are the virtual members UiViewStreetYs keeps for it;
 * nothing in the client gives the second game's street other ones, so they stay as they are.
 */
using System;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiViewStreetTw : UiViewStreetYs
	{
		internal UiViewStreetTw(Action<EGameMode> selectPlace) : base(selectPlace)
		{
		}
	}
}
