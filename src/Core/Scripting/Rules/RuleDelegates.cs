/*
 * Rule callback shapes: one is passed a function name along with the variables, the other only the
 * variables.
 */
namespace BELRIRA.Core.Scripting.Rules
{
	internal delegate void RuleInvocationDelegateHosted(string fnName, VarCollection vars);
	internal delegate void RuleInvocationDelegateNative(VarCollection vars);
}
