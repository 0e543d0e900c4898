/*
 * A Haendler-phase effect that adds its fixed increase to the number of cards that may be sold and
 * marks its card as influencing. Several such cards stack.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectIncreaseSell: Effect
    {
        private int increaseCountToSell;


        public EffectIncreaseSell(string name, int increaseCountToSell): base(name, Phase.Haendler)
        {
            this.increaseCountToSell = increaseCountToSell;
        }

        public override void executePhaseHaendler(Player player, Card card, PhaseHaendler.Data data)
        {
            data.amountToSell += increaseCountToSell;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
