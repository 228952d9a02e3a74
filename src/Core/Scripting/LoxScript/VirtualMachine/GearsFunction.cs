/*
 * Shape of a native function the script VM can call: takes an argument array and returns one
 * GearsValue.
 */
namespace BELRIRA.Core.Scripting.LoxScript.VirtualMachine
{
	internal delegate GearsValue GearsFunctionNativeDelegate(GearsValue[] args);
}
