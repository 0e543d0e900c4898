using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace sanjuan {
    /**
     * Monte Carlo variant of AIPlayer
     */
    public class AIPlayerMonteCarlo : AIPlayerBase {

        /**
         * @param hasTimeLeft tells the search whether it may go on
         */
        public AIPlayerMonteCarlo(
                Func<int, bool> hasTimeLeft) {        
            this.hasTimeLeft = hasTimeLeft;
        }
        
        private Func<int, bool> hasTimeLeft;
        
        
        /**
         * Efficiently checks if there are more than n possible actions without computing the complete list of
         * valid actions, which might be very large
         *
         * @param n the number of actions you wish to compare against
         * @return true if the number of possible actions is greater than n
         */
        private bool isMoreThanNPossibilities(GameState gameState, int n) {
            int size = 0;
            foreach (GameStateAction action in gameState.listPossibleActions()) {
                if (++size > n)
                    break;
            }
            return size > n;
        }
        
        private GameStateAction findNextBestMove() {        
            Profile.start("findNextBestMove");        
            GameStateAction action;
            GameState gameState = new GameState(gameLoop, player.id);
            
            if (isMoreThanNPossibilities(gameState, 1)) {
                Profile.start("searchNextBestAction");
            
                MonteCarloSearchTree<GameStateAction, GameState>.MonteCarloSearch search = new MonteCarloSearchTree<GameStateAction, GameState>.MonteCarloSearch(gameState);
        
                action = search.searchNextBestAction(hasTimeLeft);

                Profile.end();
            } else {
                Profile.start("pickOne");
                action = gameState.listPossibleActions().FirstOrDefault();
                Profile.end();
            }
            Profile.end();
            return action;
        }    


        protected List<Card> calculateWhichCardsToSell(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
            Card[] cards = fromCards.ToArray();
            // sort by price
            Array.Sort(cards, delegate(Card x, Card y) { 
                int xc = x.cost;
                int yc = y.cost;
                if (xc < yc) {
                    return 1;
                }
                if (xc > yc) {
                    return -1; 
                }
                return 0; 
            });
            // Take N
            return cards.Take(maxAmountToChoose).ToList();
        }


        /* Player API */
        
        public override void chooseCards(
                Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {
            if (type == Player.ChoseCardType.Produce) {
                resultCallback(calculateWhichCardsToSell(minAmountToChoose,maxAmountToChoose,fromCards), SpecialAction.NOTHING);
            } else {
                GameStateAction action = findNextBestMove();
                resultCallback(action.cards_selectedCards.Select(c => game.findCardById(c.id)).ToList(), SpecialAction.NOTHING);
            }
        }

        public override void choosePhase(
                List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) {
            GameStateAction action= findNextBestMove();
            resultCallback(action.phase_selectedPhase);
        }
        
    }
}
