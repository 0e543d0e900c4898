/*
 * Builds a ready game in a set order: deck, price table, shuffle, then players numbered from 1 and
 * named p1, p2 and so on. It also counts all of the game's cards.
 */
namespace sanjuan
{
    public static class GameExtension
    {
        public static void setupStandartGameWithSomePlayers(this Game game, CardFactory f, int playerCount)
        {
            game.setupStandardDeck(f);
            game.setupStandardPriceTable();
            game.shuffle();

            for(int i=1; i<=playerCount; i++)
                game.setupAndAddStandartPlayer(i, "p"+i);
        }

        public static int countAllCards(this Game game)
        {
            return game.allCards.Count;
        }

    }
}
