/*
 * Holds a draw amount and a production threshold. When its Aufseher hook runs, it writes both into
 * the phase data and lists its card as an influencer without marking it influencing.
 */
using UnityEngine;


namespace sanjuan
{
    public class EffectDrawIfHighProduction: Effect
    {
        private int amountToDraw;
        private int ifMoreOrEqualsThanThisAmount;


        public EffectDrawIfHighProduction(string name, int amountToDraw, int ifMoreOrEqualsThanThisAmount) : base(name, Phase.Baumeister)
        {
            this.amountToDraw = amountToDraw;
            this.ifMoreOrEqualsThanThisAmount = ifMoreOrEqualsThanThisAmount;
        }

        /// <summary>
        /// The values are assigned, not summed: with amountToDraw 1 and threshold 4, the data reads
        /// 1 and 4 whatever earlier effects wrote there.
        /// </summary>
        public override void executePhaseAufseher(Player player, Card card, PhaseAufseher.Data data)
        {
            data.amountToDrawIfHighProduction = amountToDraw;
            data.moreOrEqualsThanThisIsHighProduction = ifMoreOrEqualsThanThisAmount;
            data.amountToDrawIfHighProductionInfluencers.Add(card);
            card.isInfluencingCurrentSituation = false;
        }

    }
}
