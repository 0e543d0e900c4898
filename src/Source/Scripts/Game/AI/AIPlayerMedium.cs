/*
 * Chooses phases and cards for a computer player by scoring options with hand-tuned heuristics
 * instead of searching. choosePhase and chooseCards are the entry points: chooseCards sends each
 * choice type to a helper that either ranks cards by cost or passes weights to the inherited
 * pickWeighted, and choosePhase does the same with phases. Card weights come from
 * howUsefullIsCard, which reads the game stage and the buildings already in the player's play
 * area. Phase weights come from howUsefullIsPhase, which also uses a forecast of the next card
 * choice and, for Baumeister, a random draw. The tuning values can be written to and read from a
 * flat int list through toRawData and fromRawData, and init sets the defaults when the object is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;


namespace sanjuan {
    /// <summary>
    /// phaseWeightMap, pickWeighted, clamp, game, player and the fallback chooseCards are not
    /// declared here and come from the base classes.
    /// </summary>
    public class AIPlayerMedium : AIPlayerStupid {
        
        /// <summary>
        /// init must run before toRawData is called, because toRawData looks up every phase and
        /// production key and would throw KeyNotFoundException on an empty map.
        /// </summary>
        public AIPlayerMedium() {
            init();
        }

        /**
         * DEVELOPER  API
         */

        /**
         * Translates the AI player settings from a list of raw values
         */
        public void fromRawData(List<int>raw) {        
            // i is a read cursor into raw. The layout is 5 phase weights, then 5 production-type
            // counts, then 1 total count, then one weight for each CardDefinition.Type member,
            // then the discard and keep weights. That is 13 values plus the size of the enum, and
            // a shorter list throws ArgumentOutOfRangeException partway through loading.
            int i=0;
            
            // Each map is cleared before it is refilled, so nothing from init or from an earlier
            // load survives.
            phaseWeightMap.Clear();
            phaseWeightMap[Effect.Phase.Aufseher] = raw[i];
            phaseWeightMap[Effect.Phase.Baumeister] = raw[i+1];
            phaseWeightMap[Effect.Phase.Goldsucher] = raw[i+2];
            phaseWeightMap[Effect.Phase.Haendler] = raw[i+3];
            phaseWeightMap[Effect.Phase.Ratsherr] = raw[i+4]; 
            i+=5;
                    
            desiredProductionBuildingCountPerType.Clear();
            desiredProductionBuildingCountPerType[CardDefinition.Type.Indigokueperei] = raw[i];
            desiredProductionBuildingCountPerType[CardDefinition.Type.Zuckermuehle] = raw[i+1];
            desiredProductionBuildingCountPerType[CardDefinition.Type.Kaffeeroesterei] = raw[i+2];
            desiredProductionBuildingCountPerType[CardDefinition.Type.Tabakspeicher] = raw[i+3];
            desiredProductionBuildingCountPerType[CardDefinition.Type.Silberschmelze] = raw[i+4];
            i+=5;
                            
            desiredProductionBuildingCount = raw[i];
            i++;        

            nonProductionBuildingCardWeight.Clear();
            // This reads one value for every enum member in Enum.GetValues order, production types
            // included, so the list length follows the enum's member count.
            foreach (CardDefinition.Type cardType in Enum.GetValues(typeof(CardDefinition.Type))) {
                int weight = raw[i];
                // Weights of zero or less are not stored. Because toRawData writes 0 for a missing
                // key, a raw weight of -5 comes back as 0 after a round trip.
                if (weight > 0) {
                    nonProductionBuildingCardWeight[cardType] = weight;
                }
                i++;
            }
            
            // The discard and keep weights are always the last two values, right after the
            // per-type block.
            discardWeight = raw[i];
            keepWeight = raw[i+1];
            i+=2;

        }
        
        /// <summary>
        /// This writes values in exactly the order fromRawData reads them, so
        /// fromRawData(toRawData()) restores the same settings as long as the CardDefinition.Type
        /// enum is unchanged.
        /// </summary>
        public List<int>toRawData() {
            List<int>raw = new List<int>();
            raw.Add(phaseWeightMap[Effect.Phase.Aufseher]);
            raw.Add(phaseWeightMap[Effect.Phase.Baumeister]);
            raw.Add(phaseWeightMap[Effect.Phase.Goldsucher]);
            raw.Add(phaseWeightMap[Effect.Phase.Haendler]);
            raw.Add(phaseWeightMap[Effect.Phase.Ratsherr]);
            
            raw.Add(desiredProductionBuildingCountPerType[CardDefinition.Type.Indigokueperei]);
            raw.Add(desiredProductionBuildingCountPerType[CardDefinition.Type.Zuckermuehle]);
            raw.Add(desiredProductionBuildingCountPerType[CardDefinition.Type.Kaffeeroesterei]);
            raw.Add(desiredProductionBuildingCountPerType[CardDefinition.Type.Tabakspeicher]);
            raw.Add(desiredProductionBuildingCountPerType[CardDefinition.Type.Silberschmelze]);
            
            raw.Add(desiredProductionBuildingCount);
            
            // Each enum member gets exactly one slot, with 0 for types that have no stored weight,
            // so the list length does not depend on how many weights are set.
            foreach (CardDefinition.Type cardType in Enum.GetValues(typeof(CardDefinition.Type))) {
                if (nonProductionBuildingCardWeight.ContainsKey(cardType)) {
                raw.Add(nonProductionBuildingCardWeight[cardType]);
                } else {
                    raw.Add(0);
                }
            }
            
            raw.Add(discardWeight);
            raw.Add(keepWeight);

            return raw;
        }

        /**\
         * Internal API
         */
       
        protected int desiredProductionBuildingCount;
        /// <summary>
        /// Target number of buildings for each of the five production types, keyed by type. init
        /// and fromRawData always fill all five keys, and toRawData relies on that.
        /// </summary>
        protected Dictionary<CardDefinition.Type, int> desiredProductionBuildingCountPerType = new Dictionary<CardDefinition.Type, int>();
        protected Dictionary<CardDefinition.Type, int> nonProductionBuildingCardWeight = new Dictionary<CardDefinition.Type, int>();
        /// <summary>
        /// The discard and keep weights start at these values, are set again by init, and are
        /// replaced by fromRawData.
        /// </summary>
        protected int discardWeight = 50;
        protected int keepWeight = 1;
        
        /// <summary>
        /// This resets every tuning value to its default, so calling it after fromRawData discards
        /// the loaded settings.
        /// </summary>
        protected void init() {
            phaseWeightMap.Clear();
            phaseWeightMap[Effect.Phase.Aufseher] = 4;
            phaseWeightMap[Effect.Phase.Baumeister] = 8;
            phaseWeightMap[Effect.Phase.Goldsucher] = 2;
            phaseWeightMap[Effect.Phase.Haendler] = 4;
            phaseWeightMap[Effect.Phase.Ratsherr] = 1;
            
            desiredProductionBuildingCountPerType.Clear();
            desiredProductionBuildingCountPerType[CardDefinition.Type.Indigokueperei] = 1;
            desiredProductionBuildingCountPerType[CardDefinition.Type.Zuckermuehle] = 1;
            desiredProductionBuildingCountPerType[CardDefinition.Type.Kaffeeroesterei] = 1;
            desiredProductionBuildingCountPerType[CardDefinition.Type.Tabakspeicher] = 2;
            desiredProductionBuildingCountPerType[CardDefinition.Type.Silberschmelze] = 2;
            
            desiredProductionBuildingCount = 4;
            
            nonProductionBuildingCardWeight.Clear();
            // The weights fall in four tiers, 64, 32, 16 and 8. Types not listed here have no
            // entry, and toRawData writes 0 for them.
            nonProductionBuildingCardWeight[CardDefinition.Type.Bibliothek] = 64;
            nonProductionBuildingCardWeight[CardDefinition.Type.Markthalle] = 32;
            nonProductionBuildingCardWeight[CardDefinition.Type.Palast] = 32;
            nonProductionBuildingCardWeight[CardDefinition.Type.Rathaus] = 32;
            nonProductionBuildingCardWeight[CardDefinition.Type.Zunfthalle] = 32;
            
            nonProductionBuildingCardWeight[CardDefinition.Type.Aquaedukt] = 16;
            nonProductionBuildingCardWeight[CardDefinition.Type.Brunnen] = 16;
            nonProductionBuildingCardWeight[CardDefinition.Type.Handelsstation] = 16;
            nonProductionBuildingCardWeight[CardDefinition.Type.Steinbruch] = 16;
            nonProductionBuildingCardWeight[CardDefinition.Type.Turm] = 16;
            
            nonProductionBuildingCardWeight[CardDefinition.Type.Praefektur] = 8;
            nonProductionBuildingCardWeight[CardDefinition.Type.Reiter] = 8;
            nonProductionBuildingCardWeight[CardDefinition.Type.Siegessaeule] = 8;
            nonProductionBuildingCardWeight[CardDefinition.Type.Statue] = 8;

            discardWeight = 50;
            keepWeight = 1;    
        }
        
        /**
         * Helper methods for choosePhase / chooseCards
         */
       
        protected List<Card> calculateWhichCardsToPayWith(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
            // The method works on a copy, so removing and re-adding cards never touches the
            // caller's read-only collection.
            List<Card> tempCards = new List<Card>();
            tempCards.AddRange(fromCards);
                    
            Dictionary<Card, float> blackMarketProductionCardWeights = new Dictionary<Card, float>();                
            // Only production cards that have a card on top are weighted here: Indigokueperei 10,
            // Tabakspeicher and Zuckermuehle 5, Kaffeeroesterei and Silberschmelze 0. Any other
            // production type keeps the starting weight of 0.
            foreach (Card productionCard in from c in fromCards where c.isProductionCard() && c.cardOnTop != null select c) {
                float weight  = 0;
                switch (productionCard.type) {
                    case CardDefinition.Type.Indigokueperei:
                        weight = 10.0f;
                    break;
                    case CardDefinition.Type.Tabakspeicher: case CardDefinition.Type.Zuckermuehle:
                        weight = 5.0f;
                    break;
                    case CardDefinition.Type.Kaffeeroesterei: case CardDefinition.Type.Silberschmelze:
                        weight = 0.0f;
                    break;
                }

                blackMarketProductionCardWeights[productionCard] =  weight;
                // These cards are taken out of the candidates so that only the ones left after
                // trimming are put back.
                tempCards.Remove(productionCard);
            }                

            // Remove all but the two highest ranked production cards with good tiles
            while (blackMarketProductionCardWeights.Count > 2) {
                // Each pass removes one card with the lowest weight. For example, four loaded
                // cards weighted 10, 5, 0 and 0 need two passes, which drop both 0 cards and keep
                // 10 and 5.
                float min = blackMarketProductionCardWeights.Values.Min();
               
                // When weights tie, the card removed is the first key with that weight in the
                // dictionary's enumeration order.
                Card one = (from c in blackMarketProductionCardWeights.Keys where blackMarketProductionCardWeights[c] == min select c).First();
                blackMarketProductionCardWeights.Remove(one);
            }
            // Only the two surviving loaded production cards return to the pool. Any other loaded
            // production card cannot be chosen to pay with.
            tempCards.AddRange(blackMarketProductionCardWeights.Keys);        

            // A surviving loaded production card uses its fixed weight. Every other card is
            // weighted as 10 minus its discard usefulness, so a card scored 3 weighs 7.
            return pickWeighted(tempCards, maxAmountToChoose, delegate(Card c) {
                    if (blackMarketProductionCardWeights.ContainsKey(c)) {
                        return blackMarketProductionCardWeights[c];
                    }            
                    return (10-howUsefullIsCard(c, Player.ChoseCardType.Discard));  // HACK: Arbitrary
                });
            
        }

        protected List<Card> calculateWhichCardsToDiscard(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
            // The usefulness score is inverted so that less useful cards weigh more. A card scored
            // 1 weighs 9, and one scored 7 weighs 3.
            return pickWeighted(fromCards, maxAmountToChoose, delegate(Card c) {
                    return 10-howUsefullIsCard(c, Player.ChoseCardType.Discard);  // HACK: Arbitrary
                }); 
        }

        protected List<Card> calculateWhichCardsToKeep(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {                 
            // Keeping uses the usefulness score directly, the opposite of discarding.
            return pickWeighted(fromCards, maxAmountToChoose, delegate(Card c) {
                    return howUsefullIsCard(c, Player.ChoseCardType.Keep);
                }); 
        }

        protected List<Card> calculateWhichCardsToBuild(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
            // Cards scored 0 or below are left out before weighting. howUsefullIsCard runs once in
            // the filter and again in the weight delegate, which gives the same value because the
            // scoring has no randomness.
            return pickWeighted(from c in fromCards where howUsefullIsCard(c,Player.ChoseCardType.Build) > 0 select c, maxAmountToChoose, delegate(Card c) {
                    return howUsefullIsCard(c,Player.ChoseCardType.Build);
                }); 
        }

        protected List<Card> calculateWhichCardsToSell(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
            // The cards are copied into an array so the in-place sort does not reorder fromCards.
            Card[] cards = (from c in fromCards select c).ToArray<Card>();
            // sort by price
            Array.Sort(cards,
                delegate(Card x, Card y) { 
                    int xc = x.cost;
                    int yc = y.cost;
                    // The comparator puts higher cost first. Costs 1, 3, 2 with maxAmountToChoose
                    // 2 give the cards costing 3 and 2. Array.Sort is not stable, so cards with
                    // equal cost may come out in any order.
                    if (xc < yc) { return 1; }
                   
                    if (xc > yc) { return -1; } 
                    return 0; });                
            // Take N
            return (from c in cards.Take(maxAmountToChoose) select c).ToList<Card>();
        }

        /**
         * Public interface
         */
        public override void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) {                    
            // Each possible phase is weighted by howUsefullIsPhase and one is picked. First()
            // throws InvalidOperationException if pickWeighted returns no phase.
            Effect.Phase phase = pickWeighted(possiblePhases, 1, p => howUsefullIsPhase(p)).First();            
            resultCallback(phase);
        }

        public override void chooseCards(Player.ChoseCardType type, 
                                         int minAmountToChoose, 
                                         int maxAmountToChoose, 
                                         ReadOnlyCollection<Card> fromCards, 
                                         SpecialAction[] possibleSpecialActions, 
                                         ChoseCardResult resultCallback) {
            
            // When nothing can be chosen, the method answers with an empty list at once, and none
            // of the helpers run on an empty input.
            if (maxAmountToChoose == 0 || fromCards.Count == 0) {
                resultCallback(new List<Card>(), SpecialAction.NOTHING);
                return;
            }

            switch (type) {
                // Produce and Sell share the same rule, which takes the most expensive cards up to
                // the maximum allowed.
                case Player.ChoseCardType.Sell: case Player.ChoseCardType.Produce:
                    resultCallback(calculateWhichCardsToSell(minAmountToChoose, maxAmountToChoose,fromCards), SpecialAction.NOTHING);
                break;
                case Player.ChoseCardType.PayWith:
                    resultCallback(calculateWhichCardsToPayWith(minAmountToChoose,maxAmountToChoose,fromCards), SpecialAction.NOTHING);
                break;
                // Deposit reuses the discard weighting, which favours the least useful cards.
                case Player.ChoseCardType.Discard: case Player.ChoseCardType.Deposit:
                    resultCallback(calculateWhichCardsToDiscard(minAmountToChoose,maxAmountToChoose,fromCards), SpecialAction.NOTHING);
                break;
                case Player.ChoseCardType.Keep:
                    resultCallback(calculateWhichCardsToKeep(minAmountToChoose,maxAmountToChoose,fromCards), SpecialAction.NOTHING);
                break;
                case Player.ChoseCardType.Build:
                    resultCallback(calculateWhichCardsToBuild(minAmountToChoose,maxAmountToChoose,fromCards), SpecialAction.NOTHING);
                break;
                default:
                    // Any choice type not listed above falls back to the base class's choice.
                    base.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
                break;
            }
        }

        


        // returns the sellable of maxCardsToSell cards for coins
        protected float approximateSellResult(Player player, int maxCardsToSell) {
            // This estimates the price of each full production card in the player's play area from
            // its colour.
            float[] prices = (from c in (from c in player.playArea.cards where c.isFullProductionCard() select c) select game.getApproximatePrice(c.color)).ToArray();

            Array.Sort(prices);
            
            // The prices are sorted ascending, reversed and summed from the top. Prices 1, 2, 3
            // with maxCardsToSell 2 give 5. With no full production cards the result is 0.
            return (from p in prices.Reverse().Take(maxCardsToSell) select p).Sum();
            
        }
        
        protected int howUsefullIsPhase(Effect.Phase phase) {
            // These three counts describe the player's current hand and buildings and drive the
            // scores below.
            int handSize = player.hand.cards.Count;
            int emptyProductionCards = (from c in player.playArea.cards where c.isProductionCard() && c.cardOnTop == null select c).Count();
           
            int fulyProductiveCards = (from c in player.playArea.cards where c.isFullProductionCard() select c).Count();
              
            switch (phase) {
                case Effect.Phase.Aufseher: {
                    if (emptyProductionCards < 1) { return 0; }
                    
                    // Aufseher scores 0 with no empty production building, 3 if the empty ones are
                    // at least the forecast maximum number of cards to choose, and 2 otherwise.
                    var catchDraw = PhaseForecast.calculateCatchNextChooseCards(true, game, player, phase);                
                    if (emptyProductionCards >= catchDraw.maxAmountToChoose) {
                        return 3;
                    }
                    return 2;
                                    
                }
                case Effect.Phase.Baumeister: {
                    
                    var catchDraw = PhaseForecast.calculateCatchNextChooseCards(true, game, player, phase);                
                    // Baumeister scores 0 when the forecast allows no card to be chosen.
                    if (catchDraw.maxAmountToChoose == 0) { return 0; }
                    
                    // Chance is a function of hand size: 0..7 cards map linearly onto 0..1
                    float[] xTable = {0.0f, 0.14285715f, 0.2857143f, 0.42857143f, 0.5714286f, 0.71428573f, 0.85714287f, 1.0f };                
                    // The chance comes from the table times 100, cast to int. A hand of 3 gives
                    // 0.42857143 × 100 = 42, a hand of 1 gives 14, and a hand of 7 gives 100.
                    int chance = (int)(xTable[clamp(0,handSize,7)]*100);//idx into the xTable*100 to get 0-100 probability                                
                    
                    
                    // The phase scores 5 when the random draw is at most the chance, and 0
                    // otherwise, so its score can differ between calls in the same state.
                    if (RandomHelper.next(0, 100) <= chance) {
                        return 5;                    
                    }
                    
                    return 0;                
                }                
                case Effect.Phase.Goldsucher: {
                    // Owning a Goldgrube raises Goldsucher from 1 to 2.
                    if (player.playArea.hasAny(CardDefinition.Type.Goldgrube)) {
                        return 2;
                    }
                    return 1;
                }
                case Effect.Phase.Haendler: {
                    if (fulyProductiveCards == 0) { return 0; }
                                   
                    // Haendler is only scored past this point when at least one production
                    // building is full. Its scores are 4, 3 or 2.
                    var catchDraw = PhaseForecast.calculateCatchNextChooseCards(true, game, player, phase);                
                    // BUG: Death risc, the phase could actually be based on a totally unknown card
                    
                    float approximateSellResult = this.approximateSellResult(player, catchDraw.maxAmountToChoose);
                    // An estimated sale of 3 or more scores 4. Below that, it scores 3 if the full
                    // buildings are at least the forecast maximum number of cards, and 2
                    // otherwise.
                    if (approximateSellResult >= 3) { // HACK: atbritrary number 
                        return 4; // You could get a may be good price fo your stuff
                    } else if (fulyProductiveCards >= catchDraw.maxAmountToChoose) {
                        return 3;
                    } else {
                        return 2;
                    }
                    
                }
                case Effect.Phase.Ratsherr: {
                    // Owning a Praefektur raises Ratsherr from 2 to 3.
                    if (player.playArea.has(CardDefinition.Type.Praefektur)) {
                        return 3;
                    }
                    return 2;
                }   
            }
            // Any phase not handled in the switch gets a neutral score of 2.
            return 2;
        }

        protected float howUsefullIsCard(Card card, Player.ChoseCardType context) {
            float modifier = 0;
            // The stage is judged by every card in the play area. 0–4 cards is early, 5–8 is early
            // midgame and 9–11 is late midgame. At 12 or more all three flags are false, so
            // branches that test a flag take their else value.
            int buildingCountInPlayArea = player.playArea.cards.Count; // HACK: Counting only the generic buildings might be better                        
            int productionBuildingCountInPlayArea = (from c in player.playArea.cards where c.isProductionCard() select c).Count();
            
            
            bool isEarlyGame = (0 <= buildingCountInPlayArea && buildingCountInPlayArea < 5); 
            bool isMidGameEarly = (5 <= buildingCountInPlayArea && buildingCountInPlayArea < 9);
            bool isMidGameLate = (9 <= buildingCountInPlayArea && buildingCountInPlayArea < 12);

            // HACK: Ensures that empty spaces are not bought because maybe the opponent needs means to generate
            // victory points                
            if (!card.isProductionCard() && 
                 player.playArea.hasAny(card.type)) {
                // A non-production card whose type is already in the play area scores 0 outright,
                // and the victory-point bonus is skipped. Production cards are not blocked this
                // way and may be scored again.
                return 0; // For card diversity
            } 
            switch (card.type) {            
                case CardDefinition.Type.Indigokueperei: {                
                   // Owning a Zunfthalle gives every production type 7. For Indigokueperei the
                   // other branch gives 2 only with one of the listed buildings, fewer than two
                   // Indigokueperei, and a stage other than late midgame.
                   if (player.playArea.has(CardDefinition.Type.Zunfthalle)) {
                        modifier = 7.0f;
                    } else if (player.playArea.hasAny(CardDefinition.Type.Aquaedukt, CardDefinition.Type.Schwarzmarkt, CardDefinition.Type.Handelsstation) && player.playArea.countNumberOfType(CardDefinition.Type.Indigokueperei) < 2 && !isMidGameLate){
                        modifier = 2;
                    } else {
                        modifier = 0;
                    }
                }break;            
                case CardDefinition.Type.Zuckermuehle: {
                    if (player.playArea.has(CardDefinition.Type.Zunfthalle)) {
                        modifier = 7.0f;
                    } else if ( player.playArea.hasAny(CardDefinition.Type.Zuckermuehle)) {
                        modifier = 0;
                    } else if ( player.playArea.hasAny(CardDefinition.Type.Schmiede, CardDefinition.Type.Schwarzmarkt, CardDefinition.Type.Brunnen, CardDefinition.Type.Handelsstation)){
                        modifier = 3;
                    } else if (isEarlyGame) {
                        modifier = 4;
                    } else {
                        modifier = 0;
                    }
                }break; 
                case CardDefinition.Type.Kaffeeroesterei: case CardDefinition.Type.Silberschmelze: case CardDefinition.Type.Tabakspeicher: {
                    if (player.playArea.has(CardDefinition.Type.Zunfthalle)) {
                        modifier = 7.0f;
                    } else {
                        // The three dearer production types are scored by cost, relative to a cost
                        // of 3. If more than two of them are already played, the score is 2 +
                        // (cost − 3), and otherwise 5 + (cost − 3). A cost-4 card with one played
                        // gives 6.
                        int productionBuildingsPlayed = player.playArea.countNumberOfTypes(CardDefinition.Type.Tabakspeicher, CardDefinition.Type.Kaffeeroesterei, CardDefinition.Type.Silberschmelze);                    
                        if (productionBuildingsPlayed > 2) {
                            modifier =2 + (card.cost-3);
                        }
                        else {
                            modifier = 5 + (card.cost-3);
                        }
                    }
                }break;            
                case CardDefinition.Type.Archiv: {
                        modifier = 1;
                }break;            
                case CardDefinition.Type.Goldgrube: {
                    if (isEarlyGame) {
                        modifier = 2;
                    } else {
                        modifier = 1;
                    }
                }break;
                case CardDefinition.Type.Schmiede: {
                    if (isEarlyGame) {
                        modifier = 2;
                    } else {
                        modifier = 1;
                    }
                }break;
                // The score is built by adding, starting from 0, so Schwarzmarkt ends between 0
                // and 2.
                case CardDefinition.Type.Schwarzmarkt: {
                    if (isEarlyGame) {
                        modifier+=1;
                    } 
                    if (player.playArea.has(CardDefinition.Type.Aquaedukt)) {
                        modifier+=1;
                    }
                }break;
                case CardDefinition.Type.Kran: {
                    modifier = 0;
                }break;
                case CardDefinition.Type.Marktstand: {
                    modifier = 1;
                }break;
                case CardDefinition.Type.Armenhaus: {
                    if (player.playArea.has(CardDefinition.Type.Turm) ) {
                        modifier = 0;
                    } else if (isEarlyGame) {
                        modifier = 2;
                    } else {
                        modifier = 1;
                    }
                }break;
                case CardDefinition.Type.Handelsstation: {
                    if (isMidGameLate || productionBuildingCountInPlayArea<2) {
                        modifier = 0;
                    } else if (player.playArea.hasAny(CardDefinition.Type.Marktstand, CardDefinition.Type.Aquaedukt)) {
                        modifier = 2;
                    } else {
                        modifier = 1;
                    }
                }break;
                case CardDefinition.Type.Brunnen: {
                    if (isMidGameLate || productionBuildingCountInPlayArea<2) {
                        modifier = 0;
                    } else {
                        modifier = 2;
                    }
                }break;
                case CardDefinition.Type.Aquaedukt: {
                    if (isMidGameEarly && player.playArea.hasAny(CardDefinition.Type.Tabakspeicher, CardDefinition.Type.Silberschmelze, CardDefinition.Type.Zuckermuehle)) {
                        modifier = 3;
                    } else {
                        modifier = 2;
                    }
                }break;
                // The score is the sum of three independent adjustments, so it ranges from -1 to
                // 2. A negative total is filtered out when choosing cards to build.
                case CardDefinition.Type.Schreinerei: {
                    if (isEarlyGame || isMidGameEarly) { modifier += 1; }
                    if (productionBuildingCountInPlayArea >= 2 || player.playArea.hasAny(CardDefinition.Type.Goldgrube, CardDefinition.Type.Praefektur)) { modifier += 1; }
                    if (player.playArea.has(CardDefinition.Type.Armenhaus)) { modifier -= 1; }
                } break;
                case CardDefinition.Type.Kapelle: {
                    modifier = 0;
                }break;
                
                case CardDefinition.Type.Praefektur: {
                    if (isEarlyGame) { modifier = 4; }
                    else if (isMidGameEarly) { modifier = 3; } 
                    else {modifier = 1; }
                }break;
                case CardDefinition.Type.Statue: {
                    if (isMidGameLate) { modifier = 4; }
                    else { modifier = 1; }
                    
                }break;
                case CardDefinition.Type.Markthalle: {
                    if (player.playArea.has(CardDefinition.Type.Zunfthalle)) {
                        modifier = 0;
                    } else if (isEarlyGame) { modifier = 3; }
                     else { modifier = 2; }
                }break;
                case CardDefinition.Type.Steinbruch: {
                        if (isMidGameEarly) {
                            modifier = 3;
                        } else {
                            modifier = 1;
                        }
                }break;
                case CardDefinition.Type.Siegessaeule: {
                    if (isMidGameLate) { modifier = 4; }
                    else { modifier = 1; }
                }break;
                case CardDefinition.Type.Reiter: {
                    if (isMidGameEarly) { modifier = 3; }
                    else if (isMidGameLate) {modifier = 4; }
                    else { modifier = 1; }
                }break;
                case CardDefinition.Type.Bibliothek: {
                    if (isMidGameEarly) { modifier = 2; }
                    else { modifier = 1; }
                }break;
                case CardDefinition.Type.Rathaus: {
                    // Rathaus scores 3 only with more than 6 cards in the play area, and 0
                    // otherwise.
                    if (buildingCountInPlayArea > 6) {
                        modifier = 3; 
                    } else { modifier = 0; }
                }break;
                case CardDefinition.Type.Zunfthalle: {          
                    // More than 4 production buildings gives 4. Failing that, more than 5 cards in
                    // total gives 3, and otherwise the score is 0.
                    if (productionBuildingCountInPlayArea > 4) { modifier= 4; }
                    else if (buildingCountInPlayArea > 5) { modifier = 3; }
                    else { modifier = 0; }
                }break;
                case CardDefinition.Type.Palast: {
                    if (isMidGameLate || player.playArea.hasAny(CardDefinition.Type.Zunfthalle, CardDefinition.Type.Rathaus)) {
                        modifier = 3;
                    } else { modifier = 0; }
                }break;
                case CardDefinition.Type.Triumphbogen: {
                    // Each of the three monument types already owned adds 1 to a base of 3. For
                    // example, two monuments give 5, and none gives 2.
                    int monumentBuildingCount = player.playArea.countNumberOfTypes(CardDefinition.Type.Statue, CardDefinition.Type.Reiter, CardDefinition.Type.Siegessaeule);
                    if (monumentBuildingCount > 0) {
                        modifier = 3 + monumentBuildingCount;
                    } else {
                        modifier = 2;
                    }
                }break;
                case CardDefinition.Type.Turm: {
                    modifier = 2;
                } break;
                // Card types not named above, including those with no rule of their own, get a
                // flat 2.
                default: {
                    modifier = 2;
                }break;
           }
           
           // The cast makes this float division, so a card worth 2 points at cost 3 adds 2 / 3 / 6
           // ≈ 0.11. A cost of 0 gives infinity, or NaN for 0 points, instead of an exception.
           float victoryPoints = (float)card.victoryPoints / card.cost / 6.0f; // HACK: Maybe actually the max victory points would be better
           modifier += victoryPoints;
           
           return modifier;
        }
    };
}
