/*
 * Contract for a font: baseline, height and line height metrics, a glyph lookup per char, and the
 * effect and blending it needs.
 */
using BELRIRA.Core.UI.Text;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Interfaces
{
	internal interface IFont
	{
		int Baseline { get; }
		int Height { get; }
		int LineHeight { get; }

		ICharacter GetCharacter(char ch);

		bool HasBuiltInOutline { get; }
		string EffectName { get; }
		bool AlwaysAlphaBlend { get; }
	}
}
