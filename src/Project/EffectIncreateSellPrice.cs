/*
 * A Haendler-phase effect that adds its fixed amount to the price bonus for one sold card and
 * marks its card as influencing. Bonuses from several cards add up.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectIncreateSellPrice: Effect
    {
        private int priceAddition;


        public EffectIncreateSellPrice(string name, int priceAddition) : base(name, Phase.Haendler)
        {
            this.priceAddition = priceAddition;
        }

        public override void executePhaseHaendler(Player player, Card card, PhaseHaendler.Data data)
        {
            data.priceAdditionOnOneCard += priceAddition;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
