/*
 * A build-phase effect that offers the player's production buildings with a card on top as
 * payment, skipping the building about to be overbuilt. It caps how many goods may be used at two.
 */
using System.Collections.Generic;
using UnityEngine;


namespace sanjuan
{
    public class EffectSchwarzmarkt: Effect
    {
        public EffectSchwarzmarkt(string name) : base(name, Phase.Baumeister)
        {
        }

        public override void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {

            List<Card> validProductionBuildings = player.playArea.filter(delegate(Card c){
                return c.isProductionCard() && c.cardOnTop != null && (overbuildThis == null || c.id != overbuildThis.id);
            });

            data.productionBuildingsWithGoodsForPayment.AddRange(validProductionBuildings);
            // Three eligible buildings give a cap of 2, one gives 1, and none gives 0.
            data.maxGoodUsage = System.Math.Min(validProductionBuildings.Count, 2);
            card.isInfluencingCurrentSituation = true;
        }
    }
}
