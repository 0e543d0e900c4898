/*
 * Describes a request for a player to choose cards and converts it to and from a Hashtable under
 * short keys. Numbers are written as doubles and read back through JsonUtils.intFromJsonData.
 * Cards are stored as their ids and resolved against the Game when read. Special actions are
 * stored as ints.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
    public class ChooseCardsRequest
    {
        public Player.ChoseCardType type;
        public int minAmountToChoose;
        public int maxAmountToChoose;
        public IList<Card> fromCards;
        public SpecialAction[] possibleSpecialActions;

        
        public ChooseCardsRequest(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions)
        {
            this.type = type;
            this.minAmountToChoose = minAmountToChoose;
            this.maxAmountToChoose = maxAmountToChoose;
            this.fromCards = fromCards;
            this.possibleSpecialActions = possibleSpecialActions;
        }

        /// <summary>
        /// Reads the same keys that toHashtable writes. If castListFromJsonData returns null, the
        /// null-conditional ToArray keeps possibleSpecialActions null instead of throwing.
        /// </summary>
        public ChooseCardsRequest(Game game, Hashtable h)
        {
            type = (Player.ChoseCardType)JsonUtils.intFromJsonData(h["pcct"]);
            minAmountToChoose = JsonUtils.intFromJsonData(h["ccmin"]);
            maxAmountToChoose = JsonUtils.intFromJsonData(h["ccmax"]);
            fromCards = JsonUtils.cardsFromJsonData(game, h["fc"]);
            possibleSpecialActions = JsonUtils.castListFromJsonData<SpecialAction>(h["psa"], delegate(object x){
                return (SpecialAction)JsonUtils.intFromJsonData(x);
            })?.ToArray();
        }

        public void toHashtable(Hashtable h)
        {
            // The enum is cast to int and then to double, so every number in the table has the
            // same double form.
            h["pcct"] = (double)(int)type;
            h["ccmin"] = (double)minAmountToChoose;
            h["ccmax"] = (double)maxAmountToChoose;
            // fromCards must not be null here, because Select throws on a null source;
            // possibleSpecialActions, by contrast, may be null and is then stored as null.
            h["fc"] = JsonUtils.castListToJsonData<int>(fromCards.Select<Card, int>(delegate(Card c){return c.id;}));
            h["psa"] = possibleSpecialActions == null ? null : JsonUtils.castListToJsonData<int>(possibleSpecialActions.Select<SpecialAction, int>(delegate(SpecialAction x) {
                return (int)x;
            }));
        }
    }
}
