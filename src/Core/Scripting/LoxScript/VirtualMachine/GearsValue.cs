/*
 * One value of the script VM: what a native function (GearsFunctionNativeDelegate) is handed in
 * its argument array and hands back. Nothing in the client reads inside one yet.
 */
namespace BELRIRA.Core.Scripting.LoxScript.VirtualMachine
{
	internal readonly struct GearsValue
	{
	}
}
