/*
 * Stands in as the game's output during the tutorial, drawing nothing and using none of the data
 * arguments or the really flag. Every presentation callback, request notice and decision notice
 * becomes a call to TutorialMananger.instance?.nextStep. Presentation methods then pass their
 * completion callback to handleFinish, which either hands it to the tutorial manager or invokes it
 * at once, so no continuation is dropped when no manager exists. The notify methods get no
 * callback and only advance the tutorial, so the order in which the game sends outputs is what
 * steps the tutorial forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using sanjuan;

/**
	Implements a game output which ignores almost all outputs sent from the game and will relay player interaction requests
	to the tutorial manager.
*/
public class TutorialGameOutput : GameOutput
{
	/// <summary>
	/// Decides who completes an output step. With a manager present, calling finished is left to
	/// TutorialMananger.handleFinish. Without one, finished runs synchronously before the override
	/// returns, so the game's continuation chain keeps going straight away.
	/// </summary>
	protected void handleFinish(Action finished)
	{ 
		// Without this check, a scene with no tutorial manager would throw here instead of
		// completing the step.
		if(TutorialMananger.instance != null)
			TutorialMananger.instance.handleFinish(finished);
		else
			finished(); 
	}
	
	/// <summary>
	/// Each presentation override below takes the same two steps in this order: advance the
	/// tutorial first, then resolve finished, so the manager has already moved on when it is handed
	/// the callback. The ?. makes a missing manager skip the step without error.
	/// </summary>
	public override void produce(Player player, IList<Card> ontoThese, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void moveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void drawCardsToHandAndRemoveResources(Player player, IList<Card> cards, IList<Card> removeResources, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void activePlayer(Player player, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void startPhase(Effect.Phase phase, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void notifyGouverner(Player player, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void newRound(Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void overBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Card overbuildThis, IList<Card> playersHandPriorRemovingCards, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void buildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, IList<Card> playersHandPriorRemovingCards, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void depositCards(Player player, Card depositOntoThis, IList<Card> cardsToDeposit, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void choosePhase(Player player, Effect.Phase phase, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void movePhasesBack(Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }	
	public override void showPrices(PriceTable prices, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void hidePrices(Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void firstPlayerInPhase(Player firstPlayer, Effect.Phase phase, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void startRound(int roundCounter, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void availablePhases(List<Effect.Phase> availablePhases, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	/// <summary>
	/// Same sequence as the one-line overrides, only spread over several lines; its arguments are
	/// unused as well.
	/// </summary>
	public override void endRound(Action finished, bool really)
	{
		TutorialMananger.instance?.nextStep();
		handleFinish(finished);
	}
	public override void gameEnd(Game game, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void startGame(Game game, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	public override void goldgrubeWin(Player player, bool isWinning, Action finished, bool really) { TutorialMananger.instance?.nextStep(); handleFinish(finished); }
	/// <summary>
	/// Request notices carry no finished callback, so they only advance the tutorial and return
	/// nothing to the game.
	/// </summary>
	public override void notifyRequestChoosePhase(Player player, List<Effect.Phase> possiblePhases){TutorialMananger.instance?.nextStep();}
	public override void notifyRequestChooseCards(Player player, 
	                                              Player.ChoseCardType type, 
	                                              int minAmountToChoose, 
	                                              int maxAmountToChoose, 
	                                              IList<Card> fromCards, 
	                                              SpecialAction[] possibleSpecialActions){TutorialMananger.instance?.nextStep();}
	public override void notifyRequestChooseUseBibliothekNow(Player player){TutorialMananger.instance?.nextStep();}
	
	/// <summary>
	/// Decision notices also advance one step each, so a request followed by its decision moves the
	/// tutorial forward twice.
	/// </summary>
	public override void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase){TutorialMananger.instance?.nextStep();}
	public override void notifyDecisionChooseCards(Player player, IList<Card> chosenCards, SpecialAction specialAction){TutorialMananger.instance?.nextStep();}
	public override void notifyDecisionChooseUseBibliothekNow(Player player, bool useNow){ TutorialMananger.instance?.nextStep(); }
}
