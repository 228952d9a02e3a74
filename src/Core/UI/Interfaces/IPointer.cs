/*
 * Contract for a drawable mouse pointer, drawn at the mouse position scaled by a magnify factor.
 */
using BELRIRA.Core.Constants;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Interfaces
{
	internal interface IPointer
	{
		EPointerType PointerType { get; }

        void Draw(IUIDisplayBatch batch, Vector2 mousePosition, Vector2 magnifyFactor);
	}
}
