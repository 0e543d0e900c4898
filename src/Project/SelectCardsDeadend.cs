/*
 * A card selector that ignores all its arguments and never calls back, so nothing waiting on the
 * choice gets a result.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace sanjuan
{
    public class SelectCardsDeadend: SelectCards
    {
        public SelectCardsDeadend()
        {

        }


        public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {

            // does nothing
        }

    }
}
