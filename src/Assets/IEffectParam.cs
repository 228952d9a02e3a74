/*
 * Contract for a value that writes itself onto an EffectState; DrawWorldModel accepts any number
 * of these.
 */
using BELRIRA.Core.Display;

namespace BELRIRA.Assets
{
	public interface IEffectParam
	{
		void Apply(EffectState effect);
	}
}
