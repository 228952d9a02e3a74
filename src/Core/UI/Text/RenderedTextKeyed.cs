/*
 * Gives each rendered text entry an integer key, either supplied or generated, that is used to
 * find it later.
 */
namespace BELRIRA.Core.UI.Text
{
    /// <summary>
    /// Keyed rendered text class.
    /// </summary>
    public class RenderedTextKeyed : RenderedText
    {
        internal readonly int Key;
        static int _NextKey = 0;

        internal RenderedTextKeyed(string text, int maxWidth = 200, bool collapseContent = false, int? key = null)
            : base(text, maxWidth, collapseContent, false)
        {
            // Generated keys come from a static counter shared by all instances; explicit keys do
            // not advance it.
            Key = key ?? _NextKey++;
        }
    }
}
