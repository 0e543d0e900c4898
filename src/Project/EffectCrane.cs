/*
 * A build-phase effect that switches on the crane option in the shared build data and marks its
 * card as influencing the current situation.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectCrane: Effect
    {
        public EffectCrane(string name): base(name, Phase.Baumeister)
        {
        }

        public override void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {
            data.isCraneAvailable = true;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
