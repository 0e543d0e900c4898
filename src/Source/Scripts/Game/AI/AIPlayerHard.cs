/*
 * An AI player that answers phase and card choices by scoring the options and passing the scores
 * to AIPlayerBase.pickWeighted. Phase scores come from RatingPhase and card scores from RatingCard
 * via howUsefullIsCard. For Discard, PayWith and Deposit that score is subtracted from 1000, so
 * less useful cards get larger weights. Sell and Produce choices skip weighting and take the most
 * expensive cards. Card types without their own branch go to the AIPlayerStupid base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sanjuan;

namespace sanjuan {

public class AIPlayerHard : AIPlayerStupid {

    /// <summary>
    /// Deposits happen only when RandomHelper.next() is greater than this value.
    /// </summary>
    public const float DEPOSIT_SKIP_PROB = 1.0f;
    /// <summary>
    /// Builds happen only when RandomHelper.next() is greater than this value.
    /// </summary>
    public const float BUILD_SKIP_PROB = 0.0f;

    public AIPlayerHard() {
        init();
    }

    protected void init() {
    }

    protected List<Card> calculateWhichCardsToPayWith(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {

        // Baseline that scores are subtracted from, and the weight given to a held indigo good
        // when no Markthalle is in play.
        float topValue = 1000f;

        List<Card> allCards = new List<Card>();
        allCards.AddRange(fromCards);

        Dictionary<Card,float> blackMarketProductionCardWeights = new Dictionary<Card, float>();
        // Production cards holding a good are taken out of allCards and get their own weights
        // instead of the usefulness rating.
        foreach (Card card in fromCards.Where(c=>c.isProductionCard() && c.cardOnTop!=null)) {
            float weight = 0;
            if (!player.hasInPlay(CardDefinition.Type.Markthalle) && card.type == CardDefinition.Type.Indigokueperei) {
                weight = topValue;
            }
            blackMarketProductionCardWeights[card] = weight;
            allCards.Remove(card);
        }


        // we reduce the number of cards we can select
        while (blackMarketProductionCardWeights.Count > 2) {
            float minValue = blackMarketProductionCardWeights.Values.Min();
            Card correspondingCard = blackMarketProductionCardWeights.Keys.Where(c => blackMarketProductionCardWeights[c] == minValue).First();
            blackMarketProductionCardWeights.Remove(correspondingCard);
        }
        // The kept production cards rejoin the pool, so at most two of them can be picked.
        allCards.AddRange(blackMarketProductionCardWeights.Keys);

        return AIPlayerBase.pickWeighted(allCards, maxAmountToChoose,c=>{
            if (blackMarketProductionCardWeights.ContainsKey(c)) {
                return blackMarketProductionCardWeights[c];
            } else {
                return topValue - howUsefullIsCard(c, Player.ChoseCardType.Discard);
            }
        });
    }
    protected List<Card> calculateWhichCardsToDiscard(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {

        // Inverted usefulness: a rating of 2 gives 998, and a duplicate violet rated -100 gives
        // 1100.
        return AIPlayerBase.pickWeighted(fromCards,maxAmountToChoose,c=>1000f - howUsefullIsCard(c, Player.ChoseCardType.Discard));
    }

    protected List<Card> calculateWhichCardsToKeep(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {

        return AIPlayerBase.pickWeighted(fromCards,maxAmountToChoose, c=>howUsefullIsCard(c, Player.ChoseCardType.Keep));

    }

    protected List<Card> calculateWhichCardsToBuild(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {

        return AIPlayerBase.pickWeighted(fromCards,maxAmountToChoose, c=>howUsefullIsCard(c,Player.ChoseCardType.Build));
    }

    protected List<Card> calculateWhichCardsToSell(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
        // Sorts a copy in descending cost order: costs 1, 3, 2 with a maximum of 2 yield the cards
        // costing 3 and 2.
        Card[] a = fromCards.ToArray();
        Array.Sort(a, delegate(Card x, Card y) {
            int vx = x.cost;
            int vy = y.cost;
            if (vx < vy) {
                return 1;
            } else if (vx > vy) {
                return -1;
            } else {
                return 0;
            }
        });

        return a.Take(maxAmountToChoose).ToList();
    }

    public override void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) {
        Log.instance().write("AI", "XXXXXXXXXX PHASE");

        // Picks one phase and reports it through the callback.
        Effect.Phase phase = AIPlayerBase.pickWeighted(possiblePhases,1,p=>howUsefullIsPhase(p))[0];
        resultCallback(phase);
    }

    public override void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {

        Log.instance().write("AI", "XXXXXXXXXX CARDS "+type);

        // With nothing to pick from, or nothing allowed, this returns an empty choice before any
        // scoring.
        if (maxAmountToChoose == 0 || fromCards.Count == 0) {
            resultCallback(new List<Card>(), SpecialAction.NOTHING);
            return;
        }

        switch (type) {
            case Player.ChoseCardType.Sell:
            // Sell and Produce share the cost-ordered pick.
            case Player.ChoseCardType.Produce: {
                    resultCallback(calculateWhichCardsToSell(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    break;
                }
            case Player.ChoseCardType.PayWith: {
                    resultCallback(calculateWhichCardsToPayWith(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    break;
                }
            case Player.ChoseCardType.Deposit: {
                    // When it deposits, it uses the discard weighting.
                    if (RandomHelper.next() > DEPOSIT_SKIP_PROB) {
                        resultCallback(calculateWhichCardsToDiscard(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    } else {
                        resultCallback(new List<Card>(), SpecialAction.NOTHING);
                    }
                    break;
                }
            case Player.ChoseCardType.Discard: {
                    resultCallback(calculateWhichCardsToDiscard(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    break;
                }

            case Player.ChoseCardType.Keep: {
                    resultCallback(calculateWhichCardsToKeep(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    break;
                }
            case Player.ChoseCardType.Build: {
                    if (RandomHelper.next() > BUILD_SKIP_PROB) {
                        resultCallback(calculateWhichCardsToBuild(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
                    } else {
                        resultCallback(new List<Card>(), SpecialAction.NOTHING);
                    }
                    break;
                }

            // Other choice types use the AIPlayerStupid behaviour.
            default: {
                    base.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
                    break;
                }

        }
    }


    // for calculations, not 100% correct, because we ignore markets and influence markers
    protected float approximateSellResult(Player player, int maxCardsToSell) {

        // Prices of full production cards are sorted ascending, then reversed so Take keeps the
        // best. Prices 1, 3, 2 with two sales sum to 5.
        float[] a = player.playArea.cards.Where(c=>c.isFullProductionCard()).Select(c=>game.getApproximatePrice(c.color)).ToArray();
        Array.Sort(a);

        return a.Reverse().Take(maxCardsToSell).Sum();
    }


    protected int howUsefullIsPhase(Effect.Phase phase) {
        // Scales the rating by 10, and the int cast truncates it: 0.37 becomes 3.
        return (int)(RatingPhase.rate(phase,0,game,player,false,false) * 10);
    }

    protected float howUsefullIsCard(Card card, Player.ChoseCardType context) {
        // These three types get a flat -1 instead of a rating.
        if (card.type == CardDefinition.Type.Kran || card.type == CardDefinition.Type.Archiv || card.type == CardDefinition.Type.Schwarzmarkt) {
            return -1;
        }
        // A second copy of a violet building already in play gets -100. That keeps it out of Keep
        // and Build picks and makes it the heaviest candidate in Discard and PayWith.
        if (player.hasInPlay(card.type) && card.color == CardDefinition.Color.Violet) {
            return -100;
        }
        // All other cards use the RatingCard score for their definition.
        return RatingCard.rate(card.definition,0,game,player,0);
    }
}

}
