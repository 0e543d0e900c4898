/*
 * A build-phase effect that sets amountToDrawIfVioletWasBuild to exactly 1, assigning rather than
 * adding. It lists its card as an influencer without marking it influencing.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectDrawAdditionalCardsOnBuild: Effect
    {        
        public EffectDrawAdditionalCardsOnBuild(string name): base(name, Phase.Baumeister)
        {
        }

        public override void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {
            data.amountToDrawIfVioletWasBuild = 1;
            card.isInfluencingCurrentSituation = false;
            data.amountToDrawIfVioletWasBuildInfluencers.Add(card);
        }
    }
}
