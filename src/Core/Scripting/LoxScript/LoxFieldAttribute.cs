/*
 * Defines an attribute carrying one readonly name, fixed when the attribute is applied.
 */
using System;

namespace BELRIRA.Core.Scripting.LoxScript {
    /// <summary>
    /// AllowMultiple keeps its default of false, so each member can carry at most one name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class LoxFieldAttribute : Attribute {
        public readonly string Name;

        public LoxFieldAttribute(string name) {
            this.Name = name;
        }
    }
}
