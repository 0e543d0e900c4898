/*
 * Plain data holders, one nested Data per phase. The constructor receives the phase's base
 * amounts, and every other field starts at zero, false or an empty list until something sets it.
 * Each Influencers list sits next to the value of the same name and holds Card objects for that
 * value. Nothing here computes anything; it only carries values.
 */
using System.Collections.Generic;

namespace sanjuan
{
    // What the effects of the buildings in play change in a phase; the FSMs read it.

    public class PhaseAufseher
    {
        public class Data
        {
            /// <summary>
            /// This is the only value Data takes from its caller; the rest of the fields are filled
            /// in afterwards.
            /// </summary>
            public int amountToProduce;
            public int amountToDrawIfHighProduction;
            public int moreOrEqualsThanThisIsHighProduction;
            public List<Card> amountToDrawIfHighProductionInfluencers = new List<Card>();
            public List<Card> possibleFreeProductionCards = new List<Card>();

            public Data(int amountToProduce)
            {
                this.amountToProduce = amountToProduce;
            }
        }
    }

    public class PhaseBaumeister
    {
        public class Data
        {
            public int costReduction;
            /// <summary>
            /// The constructor puts a 0 entry for each CardDefinition.Color here, so indexing by
            /// any color finds a key instead of throwing KeyNotFoundException.
            /// </summary>
            public Dictionary<CardDefinition.Color, int> additionalCostReductionPerColor = new Dictionary<CardDefinition.Color, int>();
            public List<Card> additionalCostReductionPerColorInfluencers = new List<Card>();
            public int amountToDrawIfLessInHand;
            public List<Card> amountToDrawIfLessInHandInfluencers = new List<Card>();
            public int belowEqualThisAmountIsLess;
            public int amountToDrawIfVioletWasBuild;
            public List<Card> amountToDrawIfVioletWasBuildInfluencers = new List<Card>();
            public bool isCraneAvailable;
            public int maxGoodUsage;
            public List<Card> productionBuildingsWithGoodsForPayment = new List<Card>();

            /// <summary>
            /// costReduction is the only value the caller passes; each per-color addition begins at
            /// 0.
            /// </summary>
            public Data(int costReduction)
            {
                this.costReduction = costReduction;
                foreach (CardDefinition.Color color in System.Enum.GetValues(typeof(CardDefinition.Color)))
                {
                    additionalCostReductionPerColor[color] = 0;
                }
            }
        }
    }

    public class PhaseGoldsucher
    {
        public class Data
        {
            public int cardsToDraw;
            public bool isGoldgrubeActive;

            /// <summary>
            /// isGoldgrubeActive stays false until it is set.
            /// </summary>
            public Data(int cardsToDraw)
            {
                this.cardsToDraw = cardsToDraw;
            }
        }
    }

    public class PhaseHaendler
    {
        public class Data
        {
            public int amountToSell;
            public int priceAdditionOnOneCard;
            public int drawCountAdditionalCards;
            public int drawCountAdditionalCardsConditionMinSellCount;
            public List<Card> drawCountAdditionalCardsInfluencers = new List<Card>();

            /// <summary>
            /// priceAdditionOnOneCard and the draw counts stay 0 until they are set.
            /// </summary>
            public Data(int amountToSell)
            {
                this.amountToSell = amountToSell;
            }
        }
    }

    public class PhaseRatsherr
    {
        public class Data
        {
            public int cardsToDraw;
            public int cardsToKeep;
            public bool isAllowedToDiscardFromHand;

            /// <summary>
            /// Both the draw count and the keep count must be given here;
            /// isAllowedToDiscardFromHand starts false.
            /// </summary>
            public Data(int cardsToDraw, int cardsToKeep)
            {
                this.cardsToDraw = cardsToDraw;
                this.cardsToKeep = cardsToKeep;
            }
        }
    }

    public class PhaseRundenanfang
    {
        public class Data
        {
            public int handCardMaximum;
            public bool isKapelleActive;

            /// <summary>
            /// isKapelleActive starts false, and only the hand maximum is given.
            /// </summary>
            public Data(int handCardMaximum)
            {
                this.handCardMaximum = handCardMaximum;
            }
        }
    }
}
