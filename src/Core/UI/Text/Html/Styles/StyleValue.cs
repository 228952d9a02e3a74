/*
 * Tri-state style flag. Values are Default = 0, False = 1 and True = 2, so a zero-initialized
 * field means Default.
 */
namespace BELRIRA.Core.UI.Text.Html.Styles
{
	/// <summary>
	/// State for HTML tags. Determines how tags are evaluated when CSS class is switched
	/// </summary>
	internal enum StyleValue
	{
		/// <summary>
		/// Use stylesheet value from custom css CSS class selection
		/// </summary>
		Default,
		False,
		True
	}
}
