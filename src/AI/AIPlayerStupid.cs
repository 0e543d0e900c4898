/*
 * A simple computer opponent that answers the game's phase and card prompts through callbacks
 * rather than return values. choosePhase keeps only the offered phases that look worthwhile and
 * picks one at random, weighted by a fixed table. chooseCards produces on the most expensive
 * buildings and sells the goods with the highest current price. For any other request it picks
 * cards at random.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace sanjuan {
public class AIPlayerStupid : AIPlayerBase {

	/// <summary>
	/// Relative weights for the random phase pick: when both are reasonable, Baumeister (4) is
	/// twice as likely as Aufseher (2). choosePhase can only return phases that have an entry here.
	/// </summary>
	protected Dictionary<Effect.Phase, int> phaseWeightMap = new Dictionary<Effect.Phase, int>();
	public AIPlayerStupid() {
		phaseWeightMap[Effect.Phase.Aufseher] = 2;
		phaseWeightMap[Effect.Phase.Baumeister] = 4;
		phaseWeightMap[Effect.Phase.Goldsucher] = 1;
		phaseWeightMap[Effect.Phase.Haendler] = 2;
		phaseWeightMap[Effect.Phase.Ratsherr] = 1;
	}

	// //////////////////////////////////////
	// isPhaseReasonable

	protected static bool isPhaseReasonableAufseher(Game game, Player player) {
		// True only if some production building has no good on it yet, so producing would fill it.
		return player.playArea.cards.Any(c => c.isProductionCard() && c.cardOnTop == null);
	}

	protected static bool isPhaseReasonableHaendler(Game game, Player player) {
		// True only if some production building already holds a good that could be sold.
		return player.playArea.cards.Any(c => c.isProductionCard() && c.cardOnTop != null);
	}

	protected static bool isPhaseReasonableBaumeister(Game game, Player player) {
		// Asks the forecast which cards a Baumeister phase would offer this player; worthwhile
		// only if there is a candidate and at least one may be picked.
		PhaseForecast.CatchNextChooseCards cards = PhaseForecast.calculateCatchNextChooseCards(true, game, player, FSMFactory.Type.BAUMEISTER);
		return cards.fromCards.Count > 0 && cards.maxAmountToChoose > 0;
	}

	protected List<Effect.Phase> reasonablePhases(List<Effect.Phase> possiblePhases) {
		var list = new List<Effect.Phase>();
		foreach (var p in possiblePhases) {
			switch (p) {
			case Effect.Phase.Aufseher:
				if (isPhaseReasonableAufseher(game, player)) {
					list.Add(p);
				}
				break;
			case Effect.Phase.Baumeister:
				if (isPhaseReasonableBaumeister(game, player)) {
					list.Add(p);
				}
				break;
			case Effect.Phase.Haendler:
				if (isPhaseReasonableHaendler(game, player)) {
					list.Add(p);
				}
				break;
			// Phases without a check of their own, such as Goldsucher and Ratsherr, always count
			// as reasonable.
			default: 
				list.Add(p);
				break;
			}
		}
		return list;
	}

	public override void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) {
		var reasonablePhases = this.reasonablePhases(possiblePhases);
		if (reasonablePhases.Count == 0) {
			// If nothing looks worthwhile, fall back to every offered phase so that a choice is
			// still made.
			reasonablePhases = possiblePhases; // upsy
		}
		// Example: if Aufseher and Baumeister are reasonable, d = {Aufseher: 2, Baumeister: 4}, so
		// Baumeister is chosen with a chance of 4 in 6.
		var d = new Dictionary<Effect.Phase, int>();
		foreach (var kvp in phaseWeightMap) {
			if (reasonablePhases.Contains(kvp.Key)) {
				d[kvp.Key] = kvp.Value;
			}
		}
		resultCallback(RandomHelper.pickWeightedRandom(d));
	}
	
	protected List<Card> calculateWhichCardsToProduce(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
		var cards = fromCards.ToArray();
		// Sorts by cost, highest first, so the most expensive buildings produce; only the maximum
		// count is applied.
		Array.Sort(cards, (x, y) => {
			int cx = x.cost;
			int cy = y.cost;
			if (cx < cy) {
				return 1;
			} else if (cx > cy) {
				return -1;
			} else {
				return 0;
			}
		});
		return cards.Take(maxAmountToChoose).ToList();
	}
	
	protected List<Card> calculateWhichCardsToSell(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards) {
		var cards = fromCards.ToArray();
		var priceTable = game.getCurrentPriceTable();
		// Sorts by current price, highest first, and among equal prices by cost, lowest first.
		// Example: (price 3, cost 5), (3, 2), (2, 1) sorts as (3, 2), (3, 5), (2, 1).
		Array.Sort(cards, (x, y) => {
			int px = priceTable.getPrice(x.color);
			int py = priceTable.getPrice(y.color);
			int cx = x.cost;
			int cy = y.cost;
			if (px < py) {
				return 1;
			} else if (px > py) {
				return -1;
			} else { // equal prices
				if (cx < cy) { // sell cheaper cards first
					return -1;
				} else if (cx > cy) {
					return 1;
				} else {
					return 0;
				}
			}
		});
		return cards.Take(maxAmountToChoose).ToList();
	}
	
	public override void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {
		var chosenCards = new List<Card>();
		var collection = new List<Card>();
		collection.AddRange(fromCards);
		if (type == Player.ChoseCardType.Produce) {
			var cards = calculateWhichCardsToProduce(minAmountToChoose, maxAmountToChoose, fromCards);
			resultCallback(cards, SpecialAction.NOTHING);
		} else if (type == Player.ChoseCardType.Sell) {
			var cards = calculateWhichCardsToSell(minAmountToChoose, maxAmountToChoose, fromCards);
			resultCallback(cards, SpecialAction.NOTHING);
		} else {
			int realMaxAmountToChoose = maxAmountToChoose;
			if (type == Player.ChoseCardType.Deposit) {
				// For Deposit, the number of cards is random within the given bounds instead of
				// always the maximum.
				realMaxAmountToChoose = RandomHelper.next(minAmountToChoose, maxAmountToChoose);
			}
			// Capped at the number of available cards; the random draws come from the copy, not
			// from fromCards itself.
			int actualAmountToChoose = Math.Min(realMaxAmountToChoose, collection.Count);
			for (int i = 0; i < actualAmountToChoose; i++) {
				var c = Cards.drawRandomCard(collection, random);
				chosenCards.Add(c);
			}
			resultCallback(chosenCards, SpecialAction.NOTHING);
		}
	}
}
}
