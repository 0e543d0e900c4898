/*
 * At round start this effect turns on the Kapelle flag in the round-start data and marks its card
 * as influencing. At scoring it adds one victory point for each card lying below its card.
 */
using UnityEngine;


namespace sanjuan
{
    public class EffectDepositCardsHere: Effect
    {
        public EffectDepositCardsHere(string name): base(name, Phase.Rundenanfang)
        {
        }

        public override void executePhaseRundenanfang(Player player, Card card, PhaseRundenanfang.Data data)
        {
            data.isKapelleActive = true;
            card.isInfluencingCurrentSituation = true;
        }


        public override int calculateExtraVictoryPoints(Player player, Card card)
        {
            return card.cardCountBelow;
        }
    }
}
