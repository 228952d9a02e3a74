/*
 * Holds a named Vector4 that Apply writes into the matching parameter of an effect.
 */
using BELRIRA.Core.Display;
using Microsoft.Xna.Framework;

namespace BELRIRA.Assets
{
    internal class EffectParamV4 : IEffectParam
    {
        internal readonly string   Name;
        internal readonly Vector4  Value;

        internal EffectParamV4(string name, Vector4 value)
        {    
            Name  = name;
            Value = value;
        }
  
        /// <summary>
        /// Name must match a parameter declared in the effect, because the value is looked up by
        /// name.
        /// </summary>
        public void Apply(EffectState effect)
        {
            effect.Effect.Parameters[Name].SetValue(Value);
        }
    }
}
