/*
 * Contract for switching the active mouse pointer to a given EPointerType.
 */
using BELRIRA.Core.Constants;

namespace BELRIRA.Core.UI.Interfaces
{
	public interface IPointerController
	{
		void SetPointerType(EPointerType pointerType);
	}
}
