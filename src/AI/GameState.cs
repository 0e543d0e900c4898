/*
 * Adapts a copied FSMGameLoop to the MonteCarloSearchableGame interface. GameStateAction records
 * one answer to whichever request the loop is waiting on: a phase, a set of cards with a special
 * action, or whether to use the Bibliothek now. GameState lists those answers from the loop's
 * current pending request and feeds a chosen one back through the loop's trigger methods. It
 * scores a position by playing random moves for up to five more rounds on a further copy. Each
 * GameState owns its own deep copy of the loop, so searching never changes the loop it was built
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan {
public class GameStateAction : IEquatable<GameStateAction> {
	public enum Type : int {
		CHOOSE_CARDS, CHOOSE_PHASE, USE_BIBLIOTHEK_NOW
	}
	
	/// <summary>
	/// Only the fields whose prefix matches type are set by the constructors; the others keep their
	/// defaults.
	/// </summary>
	public Type type;
	public Effect.Phase phase_selectedPhase;
	public List<Card> cards_selectedCards;
	public SpecialAction cards_specialAction;
	public bool bib_useNow;
	
	/// <summary>
	/// State whose game owned the selected Card objects; GameState.applyAction compares it with
	/// itself to decide whether the cards must be remapped by id.
	/// </summary>
	public MonteCarloSearchableGame<GameStateAction> fromState;

	public GameStateAction(MonteCarloSearchableGame<GameStateAction> fromState, Effect.Phase selectedPhase) {
		this.fromState = fromState;
		this.type = Type.CHOOSE_PHASE;
		this.phase_selectedPhase = selectedPhase;
	}
	public GameStateAction(MonteCarloSearchableGame<GameStateAction> fromState, List<Card> selectedCards, SpecialAction specialAction) {
		this.fromState = fromState;
		this.type = Type.CHOOSE_CARDS;
		this.cards_selectedCards = selectedCards;
		this.cards_specialAction = specialAction;
	}
	public GameStateAction(MonteCarloSearchableGame<GameStateAction> fromState, bool useBibliothekNow) {
		this.fromState = fromState;
		this.type = Type.USE_BIBLIOTHEK_NOW;
		this.bib_useNow = useBibliothekNow;
	}

	public override string ToString() {
		switch (type) {
		case Type.CHOOSE_PHASE:
		// Any type not matched below is printed as a phase choice.
		default: return string.Format("GameStateAction(phase: {0})", phase_selectedPhase);
		case Type.CHOOSE_CARDS: return string.Format("GameStateAction(cards: {0} {1})", cards_selectedCards.contentToString(), cards_specialAction);
		case Type.USE_BIBLIOTHEK_NOW: return string.Format("GameStateAction(bib: {0})", bib_useNow);
		}
	}

	public bool Equals(GameStateAction other) {
		if (type != other.type) {
			return false;
		}
		switch (type) {
		case Type.CHOOSE_PHASE:
		default:
			return phase_selectedPhase == other.phase_selectedPhase;
		case Type.CHOOSE_CARDS:
			int c1 = this.cards_selectedCards.Count;
			int c2 = other.cards_selectedCards.Count;
			// Card actions match when the special action and list length agree and the union of
			// both lists has no more distinct cards than this list holds, so the same cards in
			// another order count as equal; card equality is whatever Card defines.
			return cards_specialAction == other.cards_specialAction && c1 == c2 && this.cards_selectedCards.Union(other.cards_selectedCards).Count() == c1;
		case Type.USE_BIBLIOTHEK_NOW:
			return this.bib_useNow == other.bib_useNow;
		}
	}

	/// <summary>
	/// Both answers are always offered; the request's content is not consulted.
	/// </summary>
	public static IEnumerable<GameStateAction> enumPossibleActionsFromUseBibliothekRequest(MonteCarloSearchableGame<GameStateAction> fromState, ChooseBibliothekNowRequest request) {
		yield return new GameStateAction(fromState, true);
		yield return new GameStateAction(fromState, false);
	}

	public static IEnumerable<GameStateAction> enumPossibleActionsFromPhaseRequest(MonteCarloSearchableGame<GameStateAction> fromState, ChoosePhaseRequest request) {
		foreach (var phase in request.possiblePhases) {
			yield return new GameStateAction(fromState, phase);
		}
	}

	public static IEnumerable<GameStateAction> enumPossibleActionsFromCardRequest(MonteCarloSearchableGame<GameStateAction> fromState, ChooseCardsRequest request) {
		int min = request.minAmountToChoose;
		// The upper bound is capped by the available cards, so maxAmountToChoose 3 with 2 cards
		// gives max 2, and a minAmountToChoose of 3 on that request then throws.
		int max = Math.Min(request.maxAmountToChoose, request.fromCards.Count);
		if (min > max) {
			throw new Exception(string.Format("invalid choose card request: min={0} max={1}", min, max));
		}
		for (int choose=min; choose <= max; choose++) {
			// Choosing zero cards yields a CRANE action first, when CRANE is among more than one
			// allowed special action, then the plain empty choice.
			if (choose == 0) {
				if (request.possibleSpecialActions.Length > 1 && request.possibleSpecialActions.toList().Contains(SpecialAction.CRANE)) {
					yield return new GameStateAction(fromState, new List<Card>(), SpecialAction.CRANE);
				}
				yield return new GameStateAction(fromState, new List<Card>(), SpecialAction.NOTHING);
			}else{
				// Each index combination of size choose is mapped back to the request's cards,
				// always paired with NOTHING.
				foreach (int[] combination in Combinatorics.iterateCombinations(request.fromCards.Count, choose)) {
					var list = combination.Select(i => request.fromCards[i]).ToList();
					yield return new GameStateAction(fromState, list, SpecialAction.NOTHING);
				}
				// When min is above zero the CRANE option is added right after the smallest
				// combinations, so together with the zero case it is listed at most once per
				// request.
				if (choose == min && request.possibleSpecialActions.Length > 1 && request.possibleSpecialActions.toList().Contains(SpecialAction.CRANE)) {
					yield return new GameStateAction(fromState, new List<Card>(), SpecialAction.CRANE);
				}
			}
		}
	}

}

public class GameState : MonteCarloSearchableGame<GameStateAction> {
	public FSMGameLoop loop;
	public int preferedWinnerId;

	/// <summary>
	/// The loop is deep-copied and each player of the copy gets the Deadend selectors, leaving the
	/// caller's loop and players unchanged.
	/// </summary>
	public GameState(FSMGameLoop loop, int preferedWinnerId) {
		this.loop = loop.deepCopy();
		this.preferedWinnerId = preferedWinnerId;

		foreach(var p in this.loop.game.players){
			p.selectCards = new SelectCardsDeadend();
			p.selectPhase = new SelectPhaseDeadend();
		}
	}
	
	public MonteCarloSearchableGame<GameStateAction> copy() {
		// Goes through the constructor, so the copy gets a fresh deep copy of the loop and the
		// Deadend selectors again.
		return new GameState(loop, preferedWinnerId);
	}
	
	/// <summary>
	/// Only the first pending request found, in the order phase, cards, Bibliothek, supplies
	/// actions. A finished game with no request yields nothing; an unfinished one with none throws,
	/// but only when the sequence is enumerated, since this is an iterator.
	/// </summary>
	public IEnumerable<GameStateAction> listPossibleActions() {
		var alreadyListed = false;
		if (!alreadyListed) {
			var request = loop.getCurrentChoosePhaseRequest();
			if (request != null) {
				foreach (var action in GameStateAction.enumPossibleActionsFromPhaseRequest(this, request)) {
					yield return action;
				}
				alreadyListed = true;
			}
		}
		if (!alreadyListed) {
			var request = loop.getCurrentChooseCardsRequest();
			if (request != null) {
				foreach (var action in GameStateAction.enumPossibleActionsFromCardRequest(this, request)) {
					yield return action;
				}
				alreadyListed = true;
			}
		}
		if (!alreadyListed) {
			var request = loop.getCurrentChooseUseBibliothekNowRequest();
			if (request != null) {
				foreach (var action in GameStateAction.enumPossibleActionsFromUseBibliothekRequest(this, request)) {
					yield return action;
				}
				alreadyListed = true;
			}
		}
		if (!alreadyListed && !isFinished()) {
			throw new Exception("no action possible?");
		}
	}
	
	public void applyAction(GameStateAction a) {
		Profile.start("remapp");
		// Card actions built on another state hold that state's Card objects; they are swapped for
		// the cards with the same id in this game, and the action's list is overwritten, so
		// afterwards the action refers to this state's cards.
		if (a.type == GameStateAction.Type.CHOOSE_CARDS && a.fromState != this && a.cards_selectedCards != null) {
			var remappedCards = a.cards_selectedCards.Select(c => this.loop.game.findCardById(c.id));
			a.cards_selectedCards = remappedCards.ToList();
		}
		Profile.end();
		switch (a.type) {
		case GameStateAction.Type.CHOOSE_CARDS:
		// Any type other than the two below is handled as a card choice.
		default:
			loop.triggerChooseCardResult(a.cards_selectedCards, a.cards_specialAction);
			break;
		case GameStateAction.Type.CHOOSE_PHASE:
			Profile.start("phase turn");
			loop.triggerChoosePhaseResult(a.phase_selectedPhase);
			Profile.end();
			break;
		case GameStateAction.Type.USE_BIBLIOTHEK_NOW:
			Profile.start("bib turn");
			loop.triggerChooseUseBibliothekNow(a.bib_useNow);
			Profile.end();
			break;
		}
	}

	/// <summary>
	/// Plays random actions on a copy until the game ends or five rounds have passed: starting at
	/// round 12 the loop stops once roundCounter reaches 17, the same round the output object is
	/// set to stop at. Each player of the copy gets seed-0 random selectors and an AIPlayerMedium
	/// controller. The score comes from endValue at that moment, whether or not the game has ended.
	/// </summary>
	public float simluateToTheEnd() {
		Profile.start("simluateToTheEnd");
		var c = (GameState)copy();

		var roundCounter = c.loop.game.roundCounter;
		c.loop.game.output = new GameOutputStoppingAtRound(roundCounter + 5);
		foreach (var player in c.loop.game.players) {
			var ai = new AIPlayerMedium();
			player.selectCards = new SelectCardsRandom(0);
			player.selectPhase = new SelectPhaseRandom(0);
			ai.controlPlayer(player, c.loop.game, c.loop);
		}
		// Sanity checks are switched off for the playout and the previous setting is put back
		// afterwards.
		var old = SanityChecks.isEnabled;
		SanityChecks.isEnabled = false;
		while (!c.isFinished() && c.loop.game.roundCounter < roundCounter + 5) {
			Profile.start("pick");
			var a = RandomHelper.pickRandom(c.listPossibleActions().toList());
			Profile.end();
			Profile.start("apply");
			c.applyAction(a);
			Profile.end();
		}
		SanityChecks.isEnabled = old;
		Profile.end();
		return c.endValue();
	}

	public bool isFinished() {
		return loop.isGameEnd();
	}
	
	/// <summary>
	/// Scores +1 when the player with preferedWinnerId wins and -1 otherwise, so the search favours
	/// that player's wins.
	/// </summary>
	public float endValue() {
		if (loop.game.calculateWinner().id == preferedWinnerId) {
			return 1;
		}
		return -1;
	}

	public override string ToString() {
		return string.Format("[loop={0}]", 
			loop
		);
	}

}
}
