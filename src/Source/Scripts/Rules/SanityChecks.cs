/*
 * Checks a game state for consistency and reports problems only through the log. It checks
 * resources on non-production cards, the violet and non-violet totals, and repeated violet
 * buildings in one play area. It also checks for repeated card ids within a player's hand and play
 * area, and for more than one governor. Finally it checks that 110 cards are found across the
 * deck, the discard and removed piles, hands, play areas and the cards under or on top of
 * buildings. isEnabled turns off every check, while the card count flag turns off only the colour
 * totals.
 */
using System.Collections.Generic;
using System.Linq;

namespace sanjuan {

public static class SanityChecks {

    public static bool isEnabled = true;
    /// <summary>
    /// Sets only the colour count flag; isEnabled is left as it is.
    /// </summary>
    public static void enableAll() {
        isCardCountCheckEnabled = true;
    }


    public static bool isCardCountCheckEnabled = true;


    public static void checkGame(Game game) {
        if (!isEnabled) return;
        foreach (Card card in game.allCards) {
            if (!card.isProductionCard()) {
                if (card.cardOnTop != null) {
                    Log.instance().writeError("SANITYCHECK", "resource on a non production card");
                }
            }
        }

        // The two colour counts use write rather than writeError, and 42 + 68 adds up to the 110
        // expected below.
        if (isCardCountCheckEnabled) {
            int violetCardCount = game.allCards.Where(c => c.color == sanjuan.CardDefinition.Color.Violet).Count();
            int nonVioletCardCount = game.allCards.Where(c => c.color != sanjuan.CardDefinition.Color.Violet).Count();
            if (nonVioletCardCount != 42) {
                Log.instance().write("SANITYCHECK", "wrong number of non violet cards: " + nonVioletCardCount);
            }
            if (violetCardCount != 68) {
                Log.instance().write("SANITYCHECK", "wrong number of violet cards: " + violetCardCount);
            }
        }

        foreach (Player player in game.players) {
            foreach (Card card in player.playArea.cards) {
                if (card.color == sanjuan.CardDefinition.Color.Violet) {
                    // Two copies of a violet building each find the other, so one duplicate pair
                    // logs the error twice.
                    int foundCount = player.playArea.cards.Where(c => c.type == card.type).Count();
                    if (foundCount > 1) {
                        Log.instance().writeError("SANITYCHECK", "some has cheated, more violets than allowed");
                    }
                }
            }
        }

        foreach (Player player in game.players) {
            IEnumerable<Card> all = player.hand.cards.Concat(player.playArea.cards);

            // Fewer distinct ids than cards means some id occurs twice; for example, ids 1, 2, 2
            // give 2 < 3.
            bool duplicate = all.Select(c => c.id).Distinct().Count() < all.Count();
            if (duplicate) {
                Log.instance().writeError("SANITYCHECK", "duplicate card id");

            }

        }

        if (game.players.Where(p => p.gouverner).Count() > 1) {
            Log.instance().writeError("SANITYCHECK", "ohoh more than 1 gouverner...");
        }
        // Cards tucked below a building and a card on top of one are added too, so a card moved
        // there still counts toward 110.
        int totalCardCount = 0;
        totalCardCount += game.deck.cards.Count;
        totalCardCount += game.deck.discardedCards.Count;
        totalCardCount += game.deck.removedCards.Count;
        foreach (Player player in game.players) {
            totalCardCount += player.countHandCards();
            totalCardCount += player.playArea.cards.Count;
            foreach (Card card in player.playArea.cards) {
                totalCardCount += card.cardCountBelow;
                totalCardCount += (card.cardOnTop != null ? 1 : 0);
            }
        }
        if (totalCardCount != 110) {
            Log.instance().writeError("SANITYCHECK", "some cards are missing: " + totalCardCount);
        }

    }
}

}
