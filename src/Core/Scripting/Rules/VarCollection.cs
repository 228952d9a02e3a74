/*
 * The variables a rule is invoked with (RuleInvocationDelegateHosted, RuleInvocationDelegateNative).
 * Nothing in the client reads or fills one yet.
 */
namespace BELRIRA.Core.Scripting.Rules
{
	internal class VarCollection
	{
	}
}
