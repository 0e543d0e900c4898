/*
 * Rates each role phase for an AI player and estimates the income of the next phase. rate wraps
 * _rate and logs the result. _rate builds a base gain from the player's built cards, optionally
 * subtracts the average gain of the other players, and optionally caps card gains that would push
 * the hand past its limit. Aufseher and Haendler use calcAproxProductionIncome, which sums the
 * best prices of eligible production cards up to the forecast choose limit. aproxNextMaxIncome
 * takes the highest aproxNextIncomeOfPhase over all phases, with no enemy subtraction and no cap.
 */
using System;
using System.Linq;

namespace sanjuan
{
    public static class RatingPhase
    {
        /// <summary>
        /// _rate divides the net Aufseher and Haendler gains by these factors, halving them.
        /// </summary>
        public static float AUFSEHER_FACTOR = 2f;
        public static float HAENDLER_FACTOR = 2f;

        /// <summary>
        /// Added to the Ratsherr gain: the Gouverneur bonus always applies, while the Bibliothek
        /// and Archiv bonuses apply only when the card counts as in play.
        /// </summary>
        public static float RATSHERR_AUSWAHL_BONUS_GOUVERNEUR = 0.3f;
        public static float RATSHERR_AUSWAHL_BONUS_BIBLIOTHEK = 0.3f;
        public static float RATSHERR_AUSWAHL_BONUS_ARCHIV = 0.2f;

        public static float GOLDSUCHER_GOLDGRUBE_WIN_CANCE = 0.25f;

        /// <summary>
        /// The share of any projected hand-card overflow that is taken off a gain in
        /// capIncomeIfCardLimitIsReached.
        /// </summary>
        public static float INCOME_CAP_FACTOR = 0.8f;

        /// <summary>
        /// The phase argument is not consulted. The chance is 0.6 for 2 or 3 players and 0.8 for
        /// any other count.
        /// </summary>
        public static float phaseChance(Effect.Phase phase, int playerCount)
        {
            if (playerCount == 2)
            {
                return 0.6f;
            }
            if (playerCount == 3)
            {
                // wild guess: 60%
                return 0.6f;
            }
            return 0.8f;
        }

        /// <summary>
        /// For Haendler, only production cards with a card on top, meaning goods to sell, are
        /// priced; for other phases only empty ones are. Prices are sorted in descending order and
        /// summed up to the forecast's maxAmountToChoose. Prices 3, 2, 1 with a limit of 2 give 5,
        /// and a null game or player gives 0.
        /// </summary>
        public static float calcAproxProductionIncome(bool hasPrivilege, Game game, Player player, Effect.Phase forecastPhase)
        {
            if (game != null && player != null)
            {
                var cardsProductionPrice = player.playArea.cards.Where(c =>
                {
                    if (forecastPhase == Effect.Phase.Haendler)
                    {
                        // only ignore if it has a predecessor, as this is how it is calculated for the haendler phase
                        return c.isProductionCard() && c.cardOnTop != null;
                    }
                    else
                    {
                        return c.isProductionCard() && c.cardOnTop == null;
                    }
                }).Select(c =>
                {
                    // as predecessor for invested captial after we used this card in this round, our assumption would make a forecast the precise predecessors
                    return game.getApproximatePrice(c.color);
                }
                ).ToArray();

                var forecast = PhaseForecast.calculateCatchNextChooseCards(hasPrivilege, game, player, forecastPhase);

                Array.Sort(cardsProductionPrice, (float a, float b) =>
                {
                    if (a < b) { return 1; }
                    if (a > b) { return -1; }
                    return 0;
                });

                return cardsProductionPrice.Take(forecast.maxAmountToChoose).Sum();
            }
            return 0;
        }

        public static float rate(Effect.Phase phase, int numberOfNextPhase, Game game, Player player, bool ignoreEnemies, bool capByHandLimit)
        {
            var rating = _rate(phase, numberOfNextPhase, game, player, ignoreEnemies, capByHandLimit);
            Log.instance().write("AI", "PHASER " + player.name + " " + phase + " total=" + rating);
            return rating;
        }

        /// <summary>
        /// Evaluates every value of Effect.Phase and keeps the highest estimate.
        /// </summary>
        public static float aproxNextMaxIncome(int numberOfNextPhase, Game game, Player player)
        {
            var phases = System.Enum.GetValues(typeof(Effect.Phase)).Cast<Effect.Phase>();

            return phases.Select(p => aproxNextIncomeOfPhase(p, numberOfNextPhase, game, player)).Max();
        }

        /// <summary>
        /// In a 2-player game a Bibliothek that has already been used counts as absent for the
        /// Ratsherr bonus; in other games a built Bibliothek always counts.
        /// </summary>
        public static float aproxNextIncomeOfPhase(Effect.Phase phase, int numberOfNextPhase, Game game, Player player)
        {
            var hasBibli = player.hasInPlay(CardDefinition.Type.Bibliothek);
            if (game.is2PlayerGame() && player.alreadyUsedHisBibliothek)
            {
                hasBibli = false;
            }

            Log.instance().assert(game != null && player != null, "you need a game context");

            switch (phase)
            {
                // aproximate all other phases as not possible ...
                case Effect.Phase.Baumeister:
                case Effect.Phase.Aufseher:
                    return 0;
                case Effect.Phase.Haendler:
                    return calcAproxProductionIncome(true, game, player, phase);
                // Gives 1, plus 1 with a Praefektur, plus the Gouverneur bonus, plus the
                // Bibliothek bonus; with both cards this is 2.6. Unlike _rate it adds no Archiv
                // bonus.
                case Effect.Phase.Ratsherr:
                    var ratsherr_gain = 1f; // default bonus for this phase
                    var hasPrafektur = player.hasInPlay(CardDefinition.Type.Praefektur);

                    ratsherr_gain = ratsherr_gain + (hasPrafektur ? 1f : 0f);
                    ratsherr_gain = ratsherr_gain + (RATSHERR_AUSWAHL_BONUS_GOUVERNEUR);
                    ratsherr_gain = ratsherr_gain + (hasBibli ? RATSHERR_AUSWAHL_BONUS_BIBLIOTHEK : 0f);
                    return ratsherr_gain;
                // An unused Bibliothek adds 1, and a used one adds 0.5 in a 2-player game when
                // numberOfNextPhase is above 0. A Goldgrube adds 0.25, so an unused Bibliothek
                // with a Goldgrube gives 2.25.
                case Effect.Phase.Goldsucher:
                    var goldsucher_gain = 1f; // default bonus for this phase
                    if (player.hasInPlay(CardDefinition.Type.Bibliothek))
                    {
                        // only 1/2 if still somebody has a card on hand (if this is the second game in a 2-KI game)
                        if (game.is2PlayerGame() && numberOfNextPhase > 0 && player.alreadyUsedHisBibliothek)
                        {
                            goldsucher_gain += 0.5f;
                        }
                        if (!player.alreadyUsedHisBibliothek)
                        {
                            goldsucher_gain++;
                        }
                    }
                    if (player.hasInPlay(CardDefinition.Type.Goldgrube))
                    {
                        goldsucher_gain = goldsucher_gain + (1 * GOLDSUCHER_GOLDGRUBE_WIN_CANCE);
                    }

                    return goldsucher_gain;
            }
            return 0;
        }

        /// <summary>
        /// Takes 80% of the amount by which hand plus gain would exceed the limit off the gain.
        /// With a hand of 6, a gain of 2 and a limit of 7, the overflow is 1 and the result is 2 -
        /// 0.8 = 1.2. A hand already well over the limit can drive the gain negative.
        /// </summary>
        static float capIncomeIfCardLimitIsReached(float income, float handCardLimit, Game game, Player player)
        {
            // cap calculation as soon as we have enough cards at hand
            // dont worry so much what to do with those cards, because we likely have many privileges and hev a sufficient mid-end-game development
            // finishing a long round before enemy players by doing so is desired, especially because the other players also might want a good round on their own
            // if we dont take our gains which are allowed us, enemies might finish the round by receiving their whole gains we considered as useless (-> against our estimation)

            var projIncome = income + player.countHandCards();
            if (projIncome > handCardLimit)
            {
                var overflow = (projIncome - handCardLimit);
                var cappedIncome = income - overflow * INCOME_CAP_FACTOR;
                Log.instance().write("AI", "income cap: normal=" + income + " limit=" + handCardLimit + " capped=" + cappedIncome);
                return cappedIncome;
            }

            return income;
        }

        static float _rate(Effect.Phase phase, int numberOfNextPhase, Game game, Player player, bool ignoreEnemies, bool capByHandLimit)
        {
            var playerHandLimit = Rules.handCardLimit(player);
            // A full or overfull hand makes Baumeister a flat 10, ahead of every other check,
            // including the forecast test below.
            if (player.countHandCards() >= playerHandLimit && phase == Effect.Phase.Baumeister)
            {
                // building is nearly alwys an good option for new cards in most cases when having nothing other to do
                return 10f;
            }

            var hasBibli = player.hasInPlay(CardDefinition.Type.Bibliothek);
            if (game.is2PlayerGame() && player.alreadyUsedHisBibliothek)
            {
                hasBibli = false;
            }

            Log.instance().assert(game != null && player != null, "you need a game context");

            switch (phase)
            {
                case Effect.Phase.Baumeister:
                    // Card bonuses add to the base of 1: the Bibliothek as in Goldsucher,
                    // Steinbruch 0.5, Schreinerei 0.4, Schmiede 0.5 and Armenhaus 0.25. Other
                    // players are not subtracted here.
                    var baumeister_gain = 1f; // default bonus for this phase
                    if (player.hasInPlay(CardDefinition.Type.Bibliothek))
                    {
                        // only 1/2 if still somebody has a card on hand (if this is the second game in a 2-KI game)
                        if (game.is2PlayerGame() && numberOfNextPhase > 0 && player.alreadyUsedHisBibliothek)
                        {
                            baumeister_gain += 0.5f;
                        }
                        if (!player.alreadyUsedHisBibliothek)
                        {
                            baumeister_gain++;
                        }
                    }
                    if (player.hasInPlay(CardDefinition.Type.Steinbruch))
                    {
                        baumeister_gain += 0.5f;
                    }
                    if (player.hasInPlay(CardDefinition.Type.Schreinerei))
                    {
                        baumeister_gain += 0.4f;
                    }
                    if (player.hasInPlay(CardDefinition.Type.Schmiede))
                    {
                        baumeister_gain += 0.5f;
                    }
                    if (player.hasInPlay(CardDefinition.Type.Armenhaus))
                    {
                        baumeister_gain += 0.25f;
                    }

                    var forecast = PhaseForecast.calculateCatchNextChooseCards(true, game, player, phase);
                    // When the forecast allows no card to be chosen, every bonus is dropped.
                    if (forecast.maxAmountToChoose == 0)
                    {
                        baumeister_gain = 0;
                    }

                    return baumeister_gain;
                case Effect.Phase.Aufseher:
                    // Own income with the privilege minus the others' average without it, then
                    // halved. Average throws on an empty sequence, so at least one other player is
                    // required.
                    var aufseher_gain = calcAproxProductionIncome(true, game, player, phase);
                    var averageAufseherOtherPlayers = game.players.Where(p => p != player).Select(
                        p => calcAproxProductionIncome(false, game, p, phase)).Average();
                    return (aufseher_gain - (ignoreEnemies ? 0 : averageAufseherOtherPlayers)) / AUFSEHER_FACTOR;
                case Effect.Phase.Haendler:
                    var haendler_gain = calcAproxProductionIncome(true, game, player, phase);
                    var averageHaendlerOtherPlayers = game.players.Where(p => p != player).Select(
                        p => calcAproxProductionIncome(false, game, p, phase)).Average();
                    // The cap is applied to the player's own gain before the enemy average is
                    // subtracted.
                    if (capByHandLimit)
                    {
                        haendler_gain = capIncomeIfCardLimitIsReached(haendler_gain, playerHandLimit, game, player);
                    }
                    return (haendler_gain - (ignoreEnemies ? 0 : averageHaendlerOtherPlayers)) / HAENDLER_FACTOR;
                case Effect.Phase.Ratsherr:
                    var ratsherr_gain = 1f; // default bonus for this phase
                    var hasPrafektur = player.hasInPlay(CardDefinition.Type.Praefektur);
                    var hasArchiv = player.hasInPlay(CardDefinition.Type.Archiv);

                    ratsherr_gain = ratsherr_gain + (hasPrafektur ? 1f : 0f);
                    ratsherr_gain = ratsherr_gain + (RATSHERR_AUSWAHL_BONUS_GOUVERNEUR);
                    ratsherr_gain = ratsherr_gain + (hasBibli ? RATSHERR_AUSWAHL_BONUS_BIBLIOTHEK : 0f);
                    ratsherr_gain = ratsherr_gain + (hasArchiv ? RATSHERR_AUSWAHL_BONUS_ARCHIV : 0f);

                    if (capByHandLimit)
                    {
                        ratsherr_gain = capIncomeIfCardLimitIsReached(ratsherr_gain, playerHandLimit, game, player);
                    }

                    // Other players are credited only the base 1 plus their Praefektur and Archiv
                    // bonuses, without the Gouverneur or Bibliothek bonus the chooser gets.
                    var averageRatsherrOtherPlayers = game.players.Where(p => p != player).Select(
                        p =>
                        {
                            var oHasPrafektur = p.hasInPlay(CardDefinition.Type.Praefektur);
                            var oHasArchiv = p.hasInPlay(CardDefinition.Type.Archiv);

                            return 1 +
                                (oHasPrafektur ? 1f : 0f) +
                                (oHasArchiv ? RATSHERR_AUSWAHL_BONUS_ARCHIV : 0f);
                        }).Average();

                    ratsherr_gain = ratsherr_gain - (ignoreEnemies ? 0 : averageRatsherrOtherPlayers);
                    return ratsherr_gain;
                case Effect.Phase.Goldsucher:
                    var goldsucher_gain = 1f; // default bonus for this phase
                    if (player.hasInPlay(CardDefinition.Type.Bibliothek))
                    {
                        // only 1/2 if still somebody has a card on hand (if this is the second game in a 2-KI game)
                        if (game.is2PlayerGame() && numberOfNextPhase > 0 && player.alreadyUsedHisBibliothek)
                        {
                            goldsucher_gain += 0.5f;
                        }
                        if (!player.alreadyUsedHisBibliothek)
                        {
                            goldsucher_gain++;
                        }
                    }
                    if (player.hasInPlay(CardDefinition.Type.Goldgrube))
                    {
                        goldsucher_gain = goldsucher_gain + (1 * GOLDSUCHER_GOLDGRUBE_WIN_CANCE);
                    }

                    if (capByHandLimit)
                    {
                        goldsucher_gain = capIncomeIfCardLimitIsReached(goldsucher_gain, playerHandLimit, game, player);
                    }

                    // Other players gain from Goldsucher only through a Goldgrube, so their
                    // average is 0.25 times the share of them who have one.
                    var averageGoldsucherOtherPlayers = game.players.Where(p => p != player).Select(
                        p =>
                        {
                            var oHasGoldgrube = p.hasInPlay(CardDefinition.Type.Goldgrube);

                            return
                                (oHasGoldgrube ? 1 * GOLDSUCHER_GOLDGRUBE_WIN_CANCE : 0f);
                        }).Average();

                    goldsucher_gain = goldsucher_gain - (ignoreEnemies ? 0 : averageGoldsucherOtherPlayers);
                    return goldsucher_gain;
            }
            return 0;
        }
    }
}
