/*
 * An Aufseher-phase effect that adds its fixed increase to the amount to produce and marks its
 * card as influencing. Several such cards stack, so two cards of 1 each add 2.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectIncreaseProduction: Effect
    {
        private int productionIncrease;


        public EffectIncreaseProduction(string name, int productionIncrease): base(name, Phase.Aufseher)
        {
            this.productionIncrease = productionIncrease;
        }

        public override void executePhaseAufseher(Player player, Card card, PhaseAufseher.Data data)
        {
            data.amountToProduce += productionIncrease;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
