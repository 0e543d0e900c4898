/*
 * An effect bound to the Nie phase that overrides no hooks.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectNo: Effect
    {
        public EffectNo(string name) : base(name, Phase.Nie)
        {
        }
    }
}
