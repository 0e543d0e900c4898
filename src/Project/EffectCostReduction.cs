/*
 * A build-phase effect that adds a fixed cost reduction for each configured color into the shared
 * build data. It records its card as a possible influencer instead of marking it as influencing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public class EffectCostReduction: Effect
    {
        private int buildCostReduction;
        private List<CardDefinition.Color> reductionForColors;

        public EffectCostReduction(string name, int buildCostReduction, List<CardDefinition.Color> reductionForColors) : base(name, Phase.Baumeister)
        {
            this.buildCostReduction = buildCostReduction;
            this.reductionForColors = reductionForColors;
        }

        public override void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {
            // Each listed color gets the reduction added on top of what other effects already put
            // there, so a color listed twice is reduced twice: 1 per entry gives 2.
            foreach (CardDefinition.Color color in reductionForColors) {
                data.additionalCostReductionPerColor[color] += buildCostReduction;
            }

            card.isInfluencingCurrentSituation = false;
            data.additionalCostReductionPerColorInfluencers.Add(card);
        }
    }
}
