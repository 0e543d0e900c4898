using System.Collections.Generic;

namespace sanjuan {
    public static class Rules {
 
  
		public static List<Card> calculateBuildableCards(Player player, int overallCostReduction, Dictionary<CardDefinition.Color, int> additionalCostReductionPerColor) 
		{
			List<Card> buildableCards = player.hand.filter((Card c) => {
	        	int colorModifier = additionalCostReductionPerColor[c.color];

	        	int totalCostReduction = c.cost
	        		- overallCostReduction
	        		- colorModifier;

	        	bool needsDeposit = player.countHandCards() - 1 < totalCostReduction;
	        	return !needsDeposit;
			});

			buildableCards = new ListCardCollection(buildableCards).filter((Card c) => {
	        	bool alreadyHave = c.color == CardDefinition.Color.Violet
	        		&& player.playArea.findAnyOfType(c.type) != null;
				return !alreadyHave;
			});

			return buildableCards;
		}

        public static int handCardLimit(Player player) {
            // we need to cache the influence marker "active" state, because
            // "rathaus" checks the victory point count of all their adjacent players,
            // but that causes a recursion, because these players will have the markets markers "on"
            // --> stack overflow
            // we could also do a cache for that, but this is easier
            bool previousState = Card.isInfluenceMarkersActive;
            Card.isInfluenceMarkersActive = false;

            PhaseRundenanfang.Data data = new PhaseRundenanfang.Data(7);
            player.playArea.visit(delegate(Card card) {
                card.effect.executePhaseRundenanfang(player, card, data);
            });

            Card.isInfluenceMarkersActive = previousState;

            return data.handCardMaximum;
        }

    }

}
