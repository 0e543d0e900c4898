/*
 * Wraps another card selector. When that selector answers, the chosen cards and special action go
 * first to the callback given at construction and then to the caller's callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace sanjuan
{
    public class SelectCardTee: SelectCards
    {
        private SelectCards wrappedSelect;
        private ChoseCardResult resultCallback;


        public SelectCardTee(SelectCards wrappedSelect, ChoseCardResult resultCallback)
        {
            this.wrappedSelect = wrappedSelect;
            this.resultCallback = resultCallback;
        }

        public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {

            // If the wrapped selector never answers, as SelectCardsDeadend does, neither callback
            // runs. An exception in the stored callback keeps the caller's callback from running.
            wrappedSelect.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, delegate(IList<Card> chosenCards, SpecialAction specialAction)
            {
                this.resultCallback(chosenCards, specialAction);
                resultCallback(chosenCards, specialAction);
            });
        }
    }
}
