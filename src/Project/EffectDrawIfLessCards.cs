/*
 * A build-phase effect that holds a draw amount and a hand-size threshold and copies both into the
 * build data when the phase runs. Its card is listed as an influencer but left unmarked.
 */
using UnityEngine;


namespace sanjuan
{
    public class EffectDrawIfLessCards: Effect
    {
        private int amountToDraw;
        private int ifLessOrEqualsThanThisAmount;


        public EffectDrawIfLessCards(string name, int amountToDraw, int ifLessOrEqualsThanThisAmount) : base(name, Phase.Baumeister)
        {
            this.amountToDraw = amountToDraw;
            this.ifLessOrEqualsThanThisAmount = ifLessOrEqualsThanThisAmount;
        }

        /// <summary>
        /// Both fields overwrite earlier values rather than stacking: amountToDraw 1 and threshold
        /// 0 leave the data at 1 and 0, whatever was there before.
        /// </summary>
        public override void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {
            data.amountToDrawIfLessInHand = amountToDraw;
            data.belowEqualThisAmountIsLess = ifLessOrEqualsThanThisAmount;
            data.amountToDrawIfLessInHandInfluencers.Add(card);
            card.isInfluencingCurrentSituation = false;
        }
    }
}
