/*
 * Fans one stream of game output events out to two GameOutput targets, a and b, so both see every
 * event in the same order. Each callback-style method forwards its arguments unchanged to a, and
 * calls the same method on b only from inside a's completion callback; the caller's finished runs
 * only from b's completion callback. So b never starts before a reports done, and if either target
 * never calls back, finished is never invoked. The notify methods take no callback and simply call
 * a, then b. Because the result is itself a GameOutput, instances can be nested to chain more than
 * two targets.
 */
using System;
using System.Collections.Generic;
using sanjuan;

//Combine two outputs and execute output actions of both.
public class ConcatGameOutput : GameOutput
{
	/// <summary>
	/// First target; it receives each event before b and is assigned only in the constructor.
	/// </summary>
	GameOutput a;
	/// <summary>
	/// Second target; for callback methods it starts only after a has called its completion action.
	/// </summary>
	GameOutput b;
	
	public ConcatGameOutput(GameOutput a, GameOutput b){
		// Checks through Log that neither target is null, since every method below dereferences
		// both fields; the message prints both arguments.
		Log.instance().assert(a != null && b != null,
		                      "its not allowed to concat null: a="+a+" b="+b);
		
		this.a = a;
		this.b = b;
	}
	
	/// <summary>
	/// really is forwarded unchanged to both targets; this class never inspects it.
	/// </summary>
	public override void produce(Player player, IList<Card> ontoThese, Action finished, bool really)
	{
		// This chaining is the pattern for every callback method: with Concat(Concat(x, y), z),
		// produce runs x, then y, then z, each from the previous one's callback, and finished
		// fires after z. The same ontoThese list object goes to both targets, so if a changes it,
		// b sees the change.
		a.produce(player, ontoThese, ()=>{
			b.produce(player, ontoThese, ()=>{
				finished();
			}, 
			really);
		}, 
		really);
	}
	
	public override void moveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to, Action finished, bool really)
	{
		// b receives exactly the cards, from and to that a received; nothing a does is reported
		// back into these arguments.
		a.moveCards(player, cards, from, to,
		            ()=>{
						b.moveCards( player, cards, from, to, 
						            ()=>{
										finished();
									},
						            really);
					},
					really);
	}
	
	public override void drawCardsToHandAndRemoveResources(Player player, IList<Card> cards, IList<Card> removeResources, Action finished, bool really)
	{
		a.drawCardsToHandAndRemoveResources(player, cards, removeResources,
					                   		()=>{
												b.drawCardsToHandAndRemoveResources(	player, cards, removeResources, 
					                               										()=>{
																							finished();
																						},
																						really);
											},
														really);
	}
	
	public override void activePlayer(Player player, Action finished, bool really)
	{
		int counter =0;
		a.activePlayer(player, ()=>{
								counter++;
							b.activePlayer(player, () => { 
								counter++;
								finished();
							}, 
										really);
							},
							really);
	}
	
	public override void startPhase(Effect.Phase phase, Action finished, bool really)
	{
		a.startPhase(phase, ()=>{
			b.startPhase(phase, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void notifyGouverner(Player player, Action finished, bool really)
	{
		a.notifyGouverner(player, ()=>{
			b.notifyGouverner(player, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void newRound(Action finished, bool really)
	{
		a.newRound(()=>{
			b.newRound(()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void overBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Card overbuildThis, IList<Card> playersHandPriorRemovingCards, Action finished, bool really)
	{
		// Both targets receive the same list instances, including the hand as it was before
		// removal, so each works from identical inputs.
		a.overBuildCard(player, buildThis, removeFromHand, removeResource, overbuildThis, playersHandPriorRemovingCards, ()=>{
			b.overBuildCard(player, buildThis, removeFromHand, removeResource, overbuildThis, playersHandPriorRemovingCards, ()=>{
				finished();
			}, really);
		}, really);
	}
	public override void buildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, IList<Card> playersHandPriorRemovingCards, Action finished, bool really)
	{
		a.buildCard(player, buildThis, removeFromHand, removeResource, playersHandPriorRemovingCards, ()=>{
			b.buildCard(player, buildThis, removeFromHand, removeResource, playersHandPriorRemovingCards, ()=>{
				finished();
			}, really);
		}, really);
	}
	public override void depositCards(Player player, Card depositOntoThis, IList<Card> cardsToDeposit, Action finished, bool really)
	{
		a.depositCards(player, depositOntoThis, cardsToDeposit, ()=>{
			b.depositCards(player, depositOntoThis, cardsToDeposit, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void choosePhase(Player player, Effect.Phase phase, Action finished, bool really)
	{
		a.choosePhase(player, phase, ()=>{
			b.choosePhase(player, phase, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void movePhasesBack(Action finished, bool really)
	{
		a.movePhasesBack(()=>{
			b.movePhasesBack(()=>{
				finished();
			}, really);
		}, really);
	}	
	
	public override void showPrices(PriceTable prices, Action finished, bool really)
	{
		a.showPrices(prices, ()=>{
			b.showPrices(prices, ()=>{
				finished();
			}, really);
		}, really);
	}
	public override void hidePrices(Action finished, bool really)
	{
		a.hidePrices(()=>{
			b.hidePrices(()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void firstPlayerInPhase(Player firstPlayer, Effect.Phase phase, Action finished, bool really)
	{
		// The extra parentheses around the lambdas change nothing; the sequencing is the same as
		// in the other methods.
		a.firstPlayerInPhase(firstPlayer, phase, (()=>{
			b.firstPlayerInPhase(firstPlayer, phase, (()=>{
				finished();
			}), really);
		}), really);
	}
	public override void startRound(int roundCounter, Action finished, bool really)
	{
		a.startRound(roundCounter, ()=>{
			b.startRound(roundCounter, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void availablePhases(List<Effect.Phase> availablePhases, Action finished, bool really)
	{
		// Both targets get the same List instance of phases.
		a.availablePhases(availablePhases, ()=>{
			b.availablePhases(availablePhases, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void endRound(Action finished, bool really){
		a.endRound(()=>{
			b.endRound(()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void gameEnd(Game game, Action finished, bool really)
	{
		a.gameEnd(game, ()=>{
			b.gameEnd(game, ()=>{
				finished();
			}, really);
		}, really);
	}
	public override void startGame(Game game, Action finished, bool really)
	{
		a.startGame(game, ()=>{
			b.startGame(game, ()=>{
				finished();
			}, really);
		}, really);
	}
	
	public override void goldgrubeWin(Player player, bool isWinning, Action finished, bool really)
	{
		a.goldgrubeWin(player, isWinning, ()=>{
			b.goldgrubeWin(player, isWinning, ()=>{
				finished();
			}, really);
		}, really);
	} 
	
	/// <summary>
	/// Request notifications have no completion callback, so b is called as soon as a returns,
	/// without waiting for anything a may start; if a throws, b is not notified.
	/// </summary>
	public override void notifyRequestChoosePhase(Player player, List<Effect.Phase> possiblePhases){
		a.notifyRequestChoosePhase(player, possiblePhases);
		b.notifyRequestChoosePhase(player, possiblePhases);
	}
	
	public override void notifyRequestChooseCards(Player player, 
	                                              Player.ChoseCardType type, 
	                                              int minAmountToChoose, 
	                                              int maxAmountToChoose, 
	                                              IList<Card> fromCards, 
	                                              SpecialAction[] possibleSpecialActions){
		a.notifyRequestChooseCards(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
		b.notifyRequestChooseCards(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
	}
	
	public override void notifyRequestChooseUseBibliothekNow(Player player){
		a.notifyRequestChooseUseBibliothekNow(player);
		b.notifyRequestChooseUseBibliothekNow(player);
	}
	
	/// <summary>
	/// Decision notifications use the same direct a-then-b order as the requests.
	/// </summary>
	public override void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase){
		a.notifyDecisionChoosePhase(player, chosenPhase);
		b.notifyDecisionChoosePhase(player, chosenPhase);
	}
	
	public override void notifyDecisionChooseCards(Player player, IList<Card> chosenCards, SpecialAction specialAction){
		a.notifyDecisionChooseCards(player, chosenCards, specialAction);
		b.notifyDecisionChooseCards(player, chosenCards, specialAction);
	}
	
	public override void notifyDecisionChooseUseBibliothekNow(Player player, bool useNow){
		a.notifyDecisionChooseUseBibliothekNow(player, useNow);
		b.notifyDecisionChooseUseBibliothekNow(player, useNow);		
	}
}
