/*
 * Horizontal text alignments. Default is defined as Left, so both equal 0 and compare equal.
 */
using BELRIRA.Assets;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Text.Html.Styles
{
	internal enum Alignments
	{
		Default = Left,
		Left = 0,
		Center = 1,
		Right = 2
	}
}
