/*
 * Scores a card definition for an AI player as a weighted sum of expected income and victory
 * points, with the weights moving from income toward points as the leading player fills the
 * 12-card play area. rate first estimates the remaining rounds through roundsToCome, then combines
 * calculateVp with calculateIncome minus the build cost from calculateEffectiveCosts. The capacity
 * and cost helpers switch off the static Card.isInfluenceMarkersActive flag, run the relevant
 * phase effect of every played card over a fresh phase data object, and then restore the flag.
 * Production estimates map cards to approximate color prices, sort them in descending order and
 * sum only as many as the capacity or forecast allows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Linq;

namespace sanjuan
{
    public static class RatingCard
    {
        public static float[] OVERPRODUCTION_REDUCE_FACTOR = new float[] { 0.75f, 0.55f, 0.25f, 0f };

        /// <summary>
        /// rate maps the game-done status from 0..1 onto START..END, so income is weighted 0.9 at
        /// the start and falls toward 0 near the end.
        /// </summary>
        public static float INCOME_FACTOR_START = 0.9f;
        public static float INCOME_FACTOR_END = 0f;

        /// <summary>
        /// The points weight rises from 0.5 to 1.5 over the same game-done range as the income
        /// weight.
        /// </summary>
        public static float VP_FACTOR_START = 0.5f;
        public static float VP_FACTOR_END = 1.5f;

        public static float SCHREINEREI_INCOME_FACTOR = 1f;
        public static float ARMENHAUS_INCOME_FACTOR = 0.75f;

        /// <summary>
        /// Used as the chance of building in a round: Steinbruch, Schreinerei and Armenhaus scale
        /// by it, and Schmiede uses the remaining 1 - 0.8 = 0.2.
        /// </summary>
        public static float BUILD_VIOLET_PROB = 0.8f;
        /// <summary>
        /// At 0 the Kapelle terms in both calculateIncome and calculateVp come out as zero.
        /// </summary>
        public static float DEPOSIT_CARD_PROB = 0f;
        public static float DISCARD_CARD_PROB = 0.1f;

        public static float GOLDSUCHER_WIN_PROB = 0.2f;

        /// <summary>
        /// estimatedGameLength returns these by player count and falls back to 12 for any other
        /// count.
        /// </summary>
        public static float AVERAGE_ROUNDS_2_PLAYER = 13;
        public static float AVERAGE_ROUNDS_3_PLAYER = 14;
        public static float AVERAGE_ROUNDS_4_PLAYER = 12;

        /// <summary>
        /// Starts with a reduction of 1 for the privilege and adds 1 more with an unused
        /// Bibliothek. Every played card's Baumeister effect then adds to the PhaseBaumeister data.
        /// The global reduction and the per-color reduction for the card's color are subtracted
        /// from its cost. The difference is returned with no floor at zero, so rate can add back
        /// more than the card costs.
        /// </summary>
        public static float calculateEffectiveCosts(bool hasPrivilege, Game game, Player player, CardDefinition cardDef)
        {
            // The caller's flag value is saved here and put back after the effect loop, so the
            // switch-off only lasts for this estimate.
            var beforeValue = Card.isInfluenceMarkersActive;
            Card.isInfluenceMarkersActive = false; // influence shouldnt change costreduction from building itself

            var reduction = hasPrivilege ? 1 : 0;
            if (hasPrivilege && player.hasInPlay(CardDefinition.Type.Bibliothek) && !player.alreadyUsedHisBibliothek)
            {
                ++reduction;
            }
            var data = new PhaseBaumeister.Data(reduction);

            foreach (var card in player.playArea.cards)
            {
                card.effect.executePhaseBaumeister(player, card, data, null);
            }

            Card.isInfluenceMarkersActive = beforeValue;

            return cardDef.cost - data.costReduction - data.additionalCostReductionPerColor[cardDef.color];
        }

        /// <summary>
        /// Base capacity is 2, or 3 with a Bibliothek in play, before the Haendler effects of the
        /// played cards may raise amountToSell. With a Bibliothek and no other effects the result
        /// is 3.
        /// </summary>
        public static int currentMaxSellCapacity(Player player)
        {
            var amount = 2;
            if (player.hasInPlay(CardDefinition.Type.Bibliothek))
            {
                amount += 1;
            }

            var beforeValue = Card.isInfluenceMarkersActive;
            Card.isInfluenceMarkersActive = false; // influence shouldnt change sell capacity
            var data = new PhaseHaendler.Data(amount);
            player.playArea.visit((card) =>
            {
                card.effect.executePhaseHaendler(player, card, data);
            });
            Card.isInfluenceMarkersActive = beforeValue;
            return data.amountToSell;
        }

        /// <summary>
        /// Mirrors currentMaxSellCapacity for the Aufseher phase. The base of 2, plus 1 with a
        /// Bibliothek, is passed through every card's Aufseher effect and read back as
        /// amountToProduce.
        /// </summary>
        public static int currentMaxProduceCapacity(Player player)
        {
            var amount = 2;
            if (player.hasInPlay(CardDefinition.Type.Bibliothek))
            {
                amount += 1;
            }
            var beforeValue = Card.isInfluenceMarkersActive;
            Card.isInfluenceMarkersActive = false; // influence shouldnt change produce capacity
            var data = new PhaseAufseher.Data(amount);
            player.playArea.visit((card) =>
            {
                card.effect.executePhaseAufseher(player, card, data);
            });
            Card.isInfluenceMarkersActive = beforeValue;
            return data.amountToProduce;
        }

        /// <summary>
        /// Returns the income of the best production cards this player can sell in one Haendler
        /// phase. For example, prices 3, 1 and 2 with a sell capacity of 2 sort to 3, 2, 1, and the
        /// result is 3 + 2 = 5. The sum is 0 when there are no production cards.
        /// </summary>
        public static float calculateMaxPossibeProductionCardIncomePerRound(Game game, Player player, IEnumerable<CardDefinition> cardDefinitions)
        {
            // only consider cards which account for currentMaxSellCapacity
            // assumption: assume using this capacity
            // note that already active aequadukts/handelsstation could use more card, we ignore this fact

            var allowedToUse = currentMaxSellCapacity(player);
            var productionCards = cardDefinitions.Where(c => c.isProductionCard());
            var productionCardsIncome = productionCards.Select(c =>
            {
                // as predecessor for invested captial after we used this card in this round, our assumption would make a forecast the precise predecessors
                return game.getApproximatePrice(c.color);
            }).ToArray();
            // The comparator puts higher prices first, so Take keeps the most valuable cards.
            Array.Sort(productionCardsIncome, (float a, float b) =>
            {
                if (a < b) { return 1; }
                if (a > b) { return -1; }
                return 0;
            });

            return productionCardsIncome.Take(allowedToUse).Sum();
        }

        /// <summary>
        /// Heuristic income of each card type over the rest of the game. Most branches multiply a
        /// per-round gain by rounds_to_come and by the chance that the phase is chosen. Steinbruch,
        /// Schreinerei and Armenhaus scale by the free slots of the play area instead. Any type
        /// without a case yields 0.
        /// </summary>
        public static float calculateIncome(CardDefinition cardDef, int numberOfNextPhase, Game game, Player player, float rounds_to_come)
        {
            switch (cardDef.type)
            {
                case CardDefinition.Type.Indigokueperei:
                case CardDefinition.Type.Silberschmelze:
                case CardDefinition.Type.Zuckermuehle:
                case CardDefinition.Type.Tabakspeicher:
                case CardDefinition.Type.Kaffeeroesterei:
                    // The income is marginal: the best sell income with the card added minus the
                    // best income without it. With capacity 2, existing prices 2 and 1, and a new
                    // card at 3, the income goes from 3 to 5, so extraMoney is 2.
                    var existingCards = player.playArea.cards.Select(c => c.definition);
                    var maxIncome = calculateMaxPossibeProductionCardIncomePerRound(game, player, existingCards);
                    var incomeWithNewCard = calculateMaxPossibeProductionCardIncomePerRound(
                        game, player, existingCards.Concat(new[] { cardDef }));
                    var extraMoney = incomeWithNewCard - maxIncome;
                    var overproductionReduceFactor = 1f; // the card is not built, therefor the money this card gains are saved in 100%
                    return extraMoney * rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Aufseher, game.players.Count) * overproductionReduceFactor;
                // Valued as the price of the next card beyond what the current choose limit
                // allows, paid out in each Aufseher round.
                case CardDefinition.Type.Aquaedukt:
                    return getApproximatePriceOfExpensiveNonProducibleSellable(false, numberOfNextPhase, game, player, Effect.Phase.Aufseher)
                        * rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Aufseher, game.players.Count);
                // Same estimate as Aquaedukt, but forecast for and weighted by the Haendler phase.
                case CardDefinition.Type.Handelsstation:
                    return getApproximatePriceOfExpensiveNonProducibleSellable(false, numberOfNextPhase, game, player, Effect.Phase.Haendler)
                        * rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Haendler, game.players.Count);
                // A flat gain of 1 for each expected Haendler round.
                case CardDefinition.Type.Markthalle:
                    return 1f * rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Haendler, game.players.Count);
                // Free slots out of 12, reduced by how far the leading player is ahead. With 5 own
                // cards and a leader at 8, this gives (12 - 5) - 3 = 4 slots and 4 * 0.8 = 3.2.
                // The result is not multiplied by rounds_to_come.
                case CardDefinition.Type.Steinbruch:
                    var availCards = (12 - player.playArea.cards.Count);
                    var moreCardsForOthers = Math.Max(0, game.players.Select(p => p.playArea.cards.Count).Max() - player.playArea.cards.Count);
                    var realAvailCards = availCards - moreCardsForOthers;
                    return realAvailCards * BUILD_VIOLET_PROB;
                // Worth nothing with fewer than 2 production cards. It is worth half with exactly
                // 2 and no Handelsstation, and full with 3 or more, or with 2 or more plus a
                // Handelsstation.
                case CardDefinition.Type.Marktstand:
                    var prodCards = player.playArea.cards.Where(c => c.isProductionCard()).Count();
                    var hasHandelsstation = player.hasInPlay(CardDefinition.Type.Handelsstation);
                    var desiredFactor = 0f;
                    if (prodCards == 2 && !hasHandelsstation)
                    {
                        desiredFactor = 0.5f;
                    }
                    else if (prodCards >= 3 || (prodCards >= 2 && hasHandelsstation))
                    {
                        desiredFactor = 1f;
                    }
                    return RatingPhase.phaseChance(Effect.Phase.Haendler, game.players.Count) * desiredFactor * rounds_to_come;
                // Same tiers as Marktstand, with Aquaedukt as the partner card and weighted by the
                // Aufseher phase.
                case CardDefinition.Type.Brunnen:
                    var prodCards2 = player.playArea.cards.Where(c => c.isProductionCard()).Count();
                    var hasAquaedukt = player.hasInPlay(CardDefinition.Type.Aquaedukt);
                    var desiredFactor2 = 0f;
                    if (prodCards2 == 2 && !hasAquaedukt)
                    {
                        desiredFactor2 = 0.5f;
                    }
                    else if (prodCards2 >= 3 || (prodCards2 >= 2 && hasAquaedukt))
                    {
                        desiredFactor2 = 1f;
                    }
                    return RatingPhase.phaseChance(Effect.Phase.Aufseher, game.players.Count) * desiredFactor2 * rounds_to_come;
                // Uses the same free-slot count as Steinbruch, scaled by
                // SCHREINEREI_INCOME_FACTOR.
                case CardDefinition.Type.Schreinerei:
                    var availCardsW = (12 - player.playArea.cards.Count);
                    var moreCardsForOthersW = Math.Max(0, game.players.Select(p => p.playArea.cards.Count).Max() - player.playArea.cards.Count);
                    var realAvailCardsW = availCardsW - moreCardsForOthersW;
                    return realAvailCardsW * BUILD_VIOLET_PROB * SCHREINEREI_INCOME_FACTOR;
                // A per-round loss that calculateVp offsets with an equal gain of points. Both are
                // 0 while DEPOSIT_CARD_PROB is 0.
                case CardDefinition.Type.Kapelle:
                    return -1f * rounds_to_come * DEPOSIT_CARD_PROB;
                case CardDefinition.Type.Schmiede:
                    return 1f * rounds_to_come * (1f - BUILD_VIOLET_PROB);
                case CardDefinition.Type.Turm:
                    return rounds_to_come * DISCARD_CARD_PROB;
                // One card per Goldsucher round, weighted by the chance of the phase and by
                // GOLDSUCHER_WIN_PROB.
                case CardDefinition.Type.Goldgrube:
                    return rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Goldsucher, game.players.Count) * GOLDSUCHER_WIN_PROB * 1f;
                case CardDefinition.Type.Praefektur:
                    return rounds_to_come * RatingPhase.phaseChance(Effect.Phase.Ratsherr, game.players.Count);
                // Uses the free-slot count scaled by 0.75 and by the Baumeister chance, not by
                // rounds_to_come.
                case CardDefinition.Type.Armenhaus:
                    var availCardsC = (12 - player.playArea.cards.Count);
                    var moreCardsForOthersC = Math.Max(0, game.players.Select(p => p.playArea.cards.Count).Max() - player.playArea.cards.Count);
                    var realAvailCardsC = availCardsC - moreCardsForOthersC;
                    return realAvailCardsC * ARMENHAUS_INCOME_FACTOR * RatingPhase.phaseChance(Effect.Phase.Baumeister, game.players.Count);
                case CardDefinition.Type.Bibliothek:
                    return 0.8f * rounds_to_come;
            }
            return 0f;
        }

        /// <summary>
        /// Returns the price of the most valuable card just past the choose limit. This is what one
        /// extra pick would add. With prices 4, 3, 2 and maxAmountToChoose 2, Skip(2) leaves 2. The
        /// result is 0 when there are fewer than maxAmountToChoose + 1 cards, or when the forecast
        /// has no fromCards.
        /// </summary>
        public static float getApproximatePriceOfExpensiveNonProducibleSellable(bool hasPrivilege, int numberOfNextPhase, Game game, Player player, Effect.Phase phase)
        {
            var forecast = PhaseForecast.calculateCatchNextChooseCards(hasPrivilege, game, player, phase);
            if (forecast.fromCards == null)
            {
                return 0;
            }

            var income_with_production_variety = forecast.fromCards.Select(c =>
            {
                // as predecessor for invested captial after we used this card in this round, our assumption would make a forecast the precise predecessors
                return game.getApproximatePrice(c.color);
            }
            ).ToArray();
            Array.Sort(income_with_production_variety, (float a, float b) =>
            {
                if (a < b) { return 1; }
                if (a > b) { return -1; }
                return 0;
            });
            return income_with_production_variety.Skip(forecast.maxAmountToChoose).Take(1).Sum();
        }

        /// <summary>
        /// Starts from the printed points and adds the bonuses that already-built Rathaus,
        /// Zunfthalle and Triumphbogen would grant this card. Palast then scales that subtotal by
        /// 1.25. The card's own bonuses are added afterwards and are not scaled. For a violet card
        /// worth 2 with Rathaus and Palast in play, this gives (2 + 1) * 1.25 = 3.75.
        /// </summary>
        public static float calculateVp(CardDefinition cardDef, int numberOfNextPhase, Game game, Player player, float rounds_to_come)
        {
            float vp = cardDef.victoryPoints;
            // pre calcs
            if (player.hasInPlay(CardDefinition.Type.Rathaus) && cardDef.isVioletCard())
            {
                vp++;
            }
            if (player.hasInPlay(CardDefinition.Type.Zunfthalle) && cardDef.isProductionCard())
            {
                vp += 2;
            }
            // The first Denkmal gains 4 from a built Triumphbogen, and each later one gains 2.
            if (player.hasInPlay(CardDefinition.Type.Triumphbogen) && cardDef.special == CardDefinition.Special.Denkmal)
            {
                int amountDenkmaler = player.playArea.cards.Where(c => c.special == CardDefinition.Special.Denkmal).Count();
                if (amountDenkmaler == 0)
                {
                    vp += 4;
                }
                else
                {
                    vp += 2;
                }
            }
            if (player.hasInPlay(CardDefinition.Type.Palast))
            {
                vp = 1.25f * vp;
            }

            // own sweet bonuses
            if (cardDef.type == CardDefinition.Type.Kapelle)
            {
                // depends on DEPOSIT_CARD_PROB
                vp += 1 * rounds_to_come * DEPOSIT_CARD_PROB;
            }
            // A Zunfthalle counts 2 per production card already built.
            if (cardDef.type == CardDefinition.Type.Zunfthalle)
            {
                vp += player.playArea.cards.Where(c => c.isProductionCard()).Count() * 2f;
            }
            // A Rathaus counts 1 per non-production card already built, which is a broader test
            // than the violet check above.
            if (cardDef.type == CardDefinition.Type.Rathaus)
            {
                vp += player.playArea.cards.Where(c => !c.isProductionCard()).Count() * 1f;
            }
            // A Palast adds a quarter of the player's current points, rounded down; 13 points give
            // 3.
            if (cardDef.type == CardDefinition.Type.Palast)
            {
                var myVps = game.calculateVps(player);
                vp += (float)Math.Floor(myVps / 4f); // gets updated
            }
            // A Triumphbogen adds 2 + 2 per built Denkmal, so 2 Denkmals give 6, and it adds
            // nothing without any Denkmal.
            if (cardDef.type == CardDefinition.Type.Triumphbogen)
            {
                int amountDenkmaler = player.playArea.cards.Where(c => c.special == CardDefinition.Special.Denkmal).Count();
                if (amountDenkmaler > 0)
                {
                    vp += 2 + 2 * amountDenkmaler;
                }
            }

            return vp;
        }

        /// <summary>
        /// The factor is clamped to 0..1, so the result always lies between a and b.
        /// </summary>
        static float lerp(float a, float b, float a_to_b_factor)
        {
            var lerp = Math.Max(0f, Math.Min(1f, a_to_b_factor));
            return (1f - lerp) * a + lerp * b;
        }

        public static float estimatedGameLength(Game game)
        {
            // values via observation ~15runs playing the game normally
            switch (game.players.Count)
            {
                case 2: return AVERAGE_ROUNDS_2_PLAYER;
                case 3: return AVERAGE_ROUNDS_3_PLAYER;
                case 4: return AVERAGE_ROUNDS_4_PLAYER;
            }
            return 12;
        }
        /// <summary>
        /// minCards is the number of free slots left to the leading player. A leader with 1 card
        /// gives (11 - 11) / 10 = 0, and with 11 cards gives 1. The value drops to -0.1 with no
        /// cards and reaches 1.1 at 12 cards.
        /// </summary>
        public static float estimatedGameDoneStatus(Game game)
        {
            var minCards = game.players.Select(p => 12 - p.playArea.cards.Count()).Min();
            return (11f - minCards) / 10f;
        }
        /// <summary>
        /// Blends two estimates by game progress. The first is the average game length shortened by
        /// the leader's cards beyond the first; the second is the leader's free slots. For 2
        /// players with a leader at 6 cards: the local estimate is 13 - 5 = 8, the bounded one is
        /// 6, and the factor is 0.5, giving 7.
        /// </summary>
        public static float roundsToCome(Game game)
        {
            var approxLength = estimatedGameLength(game);
            var localApproxLength = approxLength - (game.players.Select(p => p.playArea.cards.Count()).Max() - 1);
            var boundedApproxLength = game.players.Select(p => 12 - p.playArea.cards.Count()).Min();
            var factor = estimatedGameDoneStatus(game);
            return lerp(localApproxLength, boundedApproxLength, factor);
        }

        /// <summary>
        /// The effective cost is computed without the privilege and subtracted from income before
        /// weighting. cardAge only appears in the log line.
        /// </summary>
        public static float rate(CardDefinition cardDef, int numberOfNextPhase, Game game, Player player, int cardAge)
        {
            Log.instance().assert(game != null && player != null, "you need a game context");

            var rounds_to_come = roundsToCome(game);
            var vpGain = calculateVp(cardDef, numberOfNextPhase, game, player, rounds_to_come);
            var incomeGain = calculateIncome(cardDef, numberOfNextPhase, game, player, rounds_to_come)
                - calculateEffectiveCosts(false, game, player, cardDef);

            var incomeFactor = MathHelper.mapIntoRange(estimatedGameDoneStatus(game), 0f, 1f, INCOME_FACTOR_START, INCOME_FACTOR_END);
            var vpFactor = MathHelper.mapIntoRange(estimatedGameDoneStatus(game), 0f, 1f, VP_FACTOR_START, VP_FACTOR_END);

            var rating = incomeGain * incomeFactor + vpGain * vpFactor;
            Log.instance().write("AI", string.Format("CARDR {0} {1} age={6} rtc={5} in={2}*{7} vp={3}*{8} total={4}", player.name, cardDef.type, incomeGain, vpGain, rating, rounds_to_come, cardAge, incomeFactor, vpFactor));
            return rating;
        }
    }
}
