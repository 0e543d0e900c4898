/*
 * In the Goldsucher phase this effect only sets the Goldgrube flag in the phase data and marks its
 * card as influencing.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectDrawAndConditionalKeep: Effect
    {
        public EffectDrawAndConditionalKeep(string name) : base(name, Phase.Goldsucher)
        {
        }

        public override void executePhaseGoldsucher(Player player, Card card, PhaseGoldsucher.Data data)
        {
            data.isGoldgrubeActive = true;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
