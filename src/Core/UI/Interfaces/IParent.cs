/*
 * Contract for a control container. ChildAdd returns T, so the caller keeps the concrete control
 * type, and it can place the child at x, y. ChildLast exposes the last child.
 */
using BELRIRA.Core.UI.Controls;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Interfaces
{
	internal interface IParent
	{
		T ChildAdd<T>(T control) where T : AControl;
		T ChildAdd<T>(int x, int y, T control) where T : AControl;
		AControl ChildLast { get; }

		int Width { get; }
		int Height { get; }
		Point Size { get; }
	}
}
