/*
 * In the Haendler phase this effect sets a bonus draw of 1 card, conditioned on at least 2 cards
 * being sold. Both values are assigned, not added, so several such cards still give 1.
 */
using UnityEngine;


namespace sanjuan
{
    public class EffectDrawAdditionalCardsOnSell: Effect
    {
        public EffectDrawAdditionalCardsOnSell(string name) : base(name, Phase.Haendler)
        {
        }

        public override void executePhaseHaendler(Player player, Card card, PhaseHaendler.Data data)
        {
            data.drawCountAdditionalCards = 1;
            data.drawCountAdditionalCardsConditionMinSellCount = 2;
            data.drawCountAdditionalCardsInfluencers.Add(card);
            card.isInfluencingCurrentSituation = false;
        }
    }
}
