/*
 * A game-end effect that awards a fixed number of points for each building in the play area whose
 * color is in its configured list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public class EffectVictoryPointsForBuildings: Effect
    {
        private List<CardDefinition.Color> colors;
        private int pointsPerCard;



        public EffectVictoryPointsForBuildings(string name, List<CardDefinition.Color> colors, int pointsPerCard) : base(name, Phase.Spielende)
        {
            this.colors = colors;
            this.pointsPerCard = pointsPerCard;
        }


        public override int calculateExtraVictoryPoints(Player player, Card card)
        {
            int points = 0;

            // The filter picks the matching cards and the visitor adds pointsPerCard once per
            // match, so two matches at 2 points each give 4; an empty color list gives 0.
            player.playArea.visitFiltered(delegate(Card c){
                return colors.Contains (c.color);
            }, delegate(Card c){
                points += pointsPerCard;
            });

            return points;
        }

    }
}
