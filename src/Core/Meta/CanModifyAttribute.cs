/*
 * Marks a character property (health, mana, class, race, stats) as one that may be modified. It is
 * a marker only: it carries no data, and the client itself never reads it.
 */
using System;

namespace BELRIRA.Core.Meta
{
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class CanModifyAttribute : Attribute
	{
	}
}
