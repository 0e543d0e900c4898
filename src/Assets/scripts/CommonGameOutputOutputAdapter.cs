/*
 * Bridges the abstract GameOutput contract to a CommonGameOutput instance: every override passes
 * its arguments, including the finished callback and the really flag, unchanged to the wrapped
 * object and adds no logic of its own. The adapter never invokes finished itself, so whether and
 * when the game continues after each event rests entirely on the wrapped CommonGameOutput. The
 * wrapped instance sits in a public field, so replacing it redirects all later calls.
 */
using System.Collections.Generic;
using sanjuan;
using System;

public class CommonGameOutputOutputAdapter : GameOutput {

	/// <summary>
	/// Must be non-null before any method runs, because every override dereferences it without a
	/// check.
	/// </summary>
	public CommonGameOutput commonGameOutput;

	/// <summary>
	/// Stores the given instance as is; a null argument is accepted here and only fails on the
	/// first forwarded call.
	/// </summary>
	public CommonGameOutputOutputAdapter(CommonGameOutput commonGameOutput) {
		this.commonGameOutput = commonGameOutput;
	}

	public override void produce(Player player,
							   IList<Card> ontoThese,
							   Action finished,
							   bool really) {
		commonGameOutput.produce(player, ontoThese, finished, really);
	}

	public override void moveCards(Player player, IList<Card> cards,
								 OutputCardPositions from, OutputCardPositions to,
								 Action finished,
								 bool really) {
		commonGameOutput.moveCards(player, cards, from, to, finished, really);
	}

	/// <summary>
	/// Both card lists share the type IList&lt;Card&gt;, so swapping cards and removeResources in
	/// the forwarded call would still compile; keep the order matching CommonGameOutput.
	/// </summary>
	public override void drawCardsToHandAndRemoveResources(Player player,
														 IList<Card> cards,
														 IList<Card> removeResources,
														 Action finished,
														 bool really) {
		commonGameOutput.drawCardsToHandAndRemoveResources(player, cards, removeResources, finished, really);
	}

	public override void activePlayer(Player player,
									Action finished,
									bool really) {
		commonGameOutput.activePlayer(player, finished, really);
	}

	public override void startPhase(Effect.Phase phase,
								 Action finished,
								 bool really) {
		commonGameOutput.startPhase(phase, finished, really);
	}

	public override void notifyGouverner(Player player,
									   Action finished,
									   bool really) {
		commonGameOutput.notifyGouverner(player, finished, really);
	}

	public override void newRound(Action finished,
								bool really) {
		commonGameOutput.newRound(finished, really);
	}

	/// <summary>
	/// Same forwarding as buildCard below plus overbuildThis; three parameters are
	/// IList&lt;Card&gt;, so the argument order must be kept exactly or cards end up in the wrong
	/// role without any compile error.
	/// </summary>
	public override void overBuildCard(Player player,
									 Card buildThis,
									 IList<Card> removeFromHand,
									 IList<Card> removeResource,
									 Card overbuildThis,
									 IList<Card> playersHandPriorRemovingCards,
									 Action finished,
									 bool really) {
		commonGameOutput.overBuildCard(player, buildThis, removeFromHand, removeResource, overbuildThis, playersHandPriorRemovingCards, finished, really);
	}

	public override void buildCard(Player player,
								 Card buildThis,
								 IList<Card> removeFromHand,
								 IList<Card> removeResource,
								 IList<Card> playersHandPriorRemovingCards,
								 Action finished,
								 bool really) {
		commonGameOutput.buildCard(player, buildThis, removeFromHand, removeResource, playersHandPriorRemovingCards, finished, really);
	}

	public override void depositCards(Player player,
									Card depositOntoThis,
									IList<Card> cardsToDeposit,
									Action finished,
									bool really) {
		commonGameOutput.depositCards(player, depositOntoThis, cardsToDeposit, finished, really);
	}

	public override void choosePhase(Player player,
								   Effect.Phase phase,
								   Action finished,
								   bool really) {
		commonGameOutput.choosePhase(player, phase, finished, really);
	}

	public override void movePhasesBack(Action finished,
									  bool really) {
		commonGameOutput.movePhasesBack(finished, really);
	}

	public override void showPrices(PriceTable prices,
								  Action finished,
								  bool really) {
		commonGameOutput.showPrices(prices, finished, really);
	}
		
	public override void hidePrices(Action finished,
								  bool really) {
		commonGameOutput.hidePrices(finished, really);
	}

	public override void firstPlayerInPhase(Player firstPlayer,
										  Effect.Phase phase,
										  Action finished,
										  bool really) {
		commonGameOutput.firstPlayerInPhase(firstPlayer, phase, finished, really);
	}

	/// <summary>
	/// The round number is passed through untouched; any numbering rule lives in the caller or the
	/// wrapped object.
	/// </summary>
	public override void startRound(int roundCounter,
								  Action finished,
								  bool really) {
		commonGameOutput.startRound(roundCounter, finished, really);
	}

	public override void availablePhases(List<Effect.Phase> availablePhases,
									   Action finished,
									   bool really) {
		commonGameOutput.availablePhases(availablePhases, finished, really);
	}

	public override void endRound(Action finished,
								bool really) {
		commonGameOutput.endRound(finished, really);
	}

	public override void gameEnd(Game game,
							   Action finished,
							   bool really) {
		commonGameOutput.gameEnd(game, finished, really);
	}

	public override void startGame(Game game,
								 Action finished,
								 bool really) {
		commonGameOutput.startGame(game, finished, really);
	}

	public override void goldgrubeWin(Player player,
									bool isWinning,
									Action finished,
									bool really) {
		commonGameOutput.goldgrubeWin(player, isWinning, finished, really);
	}

	/// <summary>
	/// The notifyRequest and notifyDecision methods carry no finished callback or really flag, so
	/// they are forwarded as one-way notices with nothing to wait on.
	/// </summary>
	public override void notifyRequestChoosePhase(Player player, List<Effect.Phase> possiblePhases) {
		commonGameOutput.notifyRequestChoosePhase(player, possiblePhases);
	}

	/// <summary>
	/// minAmountToChoose and maxAmountToChoose are both int, so their order in the forwarded call
	/// is not checked by the compiler.
	/// </summary>
	public override void notifyRequestChooseCards(Player player,
												Player.ChoseCardType type,
												int minAmountToChoose,
												int maxAmountToChoose,
												IList<Card> fromCards,
												SpecialAction[] possibleSpecialActions) {
		commonGameOutput.notifyRequestChooseCards(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
	}

	public override void notifyRequestChooseUseBibliothekNow(Player player) {
		commonGameOutput.notifyRequestChooseUseBibliothekNow(player);
	}

	public override void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase) {
		commonGameOutput.notifyDecisionChoosePhase(player, chosenPhase);
	}

	public override void notifyDecisionChooseCards(Player player,
												 IList<Card> chosenCards,
												 SpecialAction specialAction) {
		commonGameOutput.notifyDecisionChooseCards(player, chosenCards, specialAction);
	}

	public override void notifyDecisionChooseUseBibliothekNow(Player player,
															bool useNow) {
		commonGameOutput.notifyDecisionChooseUseBibliothekNow(player, useNow);
	}
}
