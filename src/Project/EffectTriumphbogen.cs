/*
 * A game-end effect that counts the player's Denkmal cards with a shared static filter over the
 * play area and turns that count into a stepped bonus.
 */
using UnityEngine;

namespace sanjuan
{
    public class EffectTriumphbogen: Effect
    {
        private static CardCollection.CardFilter cardFilter = delegate(Card c){
            return c.special == CardDefinition.Special.Denkmal;
        };


        public EffectTriumphbogen(string name) : base(name, Phase.Spielende)
        {
        }


        public override int calculateExtraVictoryPoints(Player player, Card card)
        {
            int victoryPoints = 0;
            int countDenkmaeler = player.playArea.filter(cardFilter).Count;

            // Exactly 1, 2 or 3 Denkmal cards give 4, 6 or 8 points; zero, and any count above 3,
            // fall to the default and give 0.
            switch (countDenkmaeler) {
            case 1:
                victoryPoints = 4;
                break;
            case 2:
                victoryPoints = 6;
                break;
            case 3:
                victoryPoints = 8;
                break;
            default:
                break;
            }

            return victoryPoints;
        }
    }
}
