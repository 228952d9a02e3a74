/*
 * Kinds of function the script compiler handles: plain function, initializer, method or top-level
 * script.
 */
namespace BELRIRA.Core.Scripting.LoxScript.Compiling
{
	internal enum ELoxFunctionType
	{
		TYPE_FUNCTION,
		TYPE_INITIALIZER,
		TYPE_METHOD,
		TYPE_SCRIPT,
	}
}
