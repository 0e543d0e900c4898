/*
 * Adapts a plain function with the selector's signature into a card selector, passing every
 * argument through unchanged, the result callback included.
 */
using System.Collections.ObjectModel;

namespace sanjuan
{
    public class SelectCardsDelegate: SelectCards
    {
        /// <summary>
        /// The function decides when, or whether, to call resultCallback, and may answer
        /// synchronously or later.
        /// </summary>
        public delegate void ChooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback);

        private ChooseCards fun;

        public SelectCardsDelegate(ChooseCards fun)
        {
            this.fun = fun;
        }


        public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {
            fun(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
        }
    }
}
