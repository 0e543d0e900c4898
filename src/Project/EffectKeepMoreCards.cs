/*
 * A Ratsherr-phase effect that raises the number of cards kept by its fixed amount, stacking with
 * other such cards, and marks its card as influencing.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectKeepMoreCards: Effect
    {
        private int amountToKeep;


        public EffectKeepMoreCards(string name, int amountToKeep) : base(name, Phase.Ratsherr)
        {
            this.amountToKeep = amountToKeep;
        }

        public override void executePhaseRatsherr(Player player, Card card, PhaseRatsherr.Data data)
        {
            data.cardsToKeep += amountToKeep;
            card.isInfluencingCurrentSituation = true;
        }
    }
}
