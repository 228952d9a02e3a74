/*
 * The login screen's news button: a UiButton that shows a news item's headline, with its date and
 * poster under it in small type. The screen subscribes to its click to open the article.
 */
using BELRIRA.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.News;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class UiButtonNewsArticle : UiButton
	{
		internal UiButtonNewsArticle(NewsItem item)
			: base(160, 24, Html.Build(Html.Center, Html.SpanDefaultEee, item.HeadLine, Html.Break, Html.SpanSmallDdd, item.Date, " ", item.PosterName), null)
		{
			HueEdge = Colors.UiNeutralGold;
			HueFill = Colors.UiNeutralDarkPurpleLighter;
			HueOver = Colors.UiNeutralDarkPurpleOffset;
			BevelAmount = 1;
			DrawTextShadow = true;
			Noise = ELegacySound.UI_Button_Big;
		}
	}
}
