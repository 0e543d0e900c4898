/*
 * In the Aufseher phase this card offers itself as a free production slot only while nothing lies
 * on top of it. It never sets the influencing flag.
 */
using UnityEngine;


namespace sanjuan
{
    public class EffectProduce: Effect
    {
        public EffectProduce(string name): base(name, Phase.Aufseher)
        {
        }

        public override void executePhaseAufseher(Player player, Card card, PhaseAufseher.Data data)
        {
            if (card.cardOnTop == null)
            {
                data.possibleFreeProductionCards.Add(card);
            }
        }
    }
}
