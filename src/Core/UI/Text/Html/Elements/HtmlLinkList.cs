/*
 * The clickable areas of the links in a rendered text. The renderer adds the laid-out rectangle of
 * every atom written inside an <a href>, with the style that carries the address; GetHREF answers
 * which address, if any, lies under a point given in the text's own coordinates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    internal class HtmlLinkList
    {
        private readonly List<KeyValuePair<StyleState, Rectangle>> _Links = new List<KeyValuePair<StyleState, Rectangle>>();

        internal int Count => _Links.Count;

        internal void AddLink(StyleState style, Rectangle area)
        {
            _Links.Add(new KeyValuePair<StyleState, Rectangle>(style, area));
        }

        internal string GetHREF(Point position)
        {
            foreach (KeyValuePair<StyleState, Rectangle> link in _Links)
            {
                if (link.Value.Contains(position)) return link.Key.HREF;
            }
            return null;
        }
    }
}
