/*
 * Makes the phase and card choices for a computer-controlled San Juan player by rating each option
 * and passing the ratings to the inherited pickWeighted. choosePhase and chooseCards both run
 * check first. check refreshes how long cards have been in hand, maintains a list of preferred big
 * buildings, and fires the CHECK trigger on a state machine that moves between NORMAL and
 * QUICK_FINISH. Each entry point then publishes its request in a public field, fires a PRE_CHOOSE
 * trigger and clears the field before deciding. Preferred cards and the current state can force or
 * suppress the Baumeister phase, limit what gets built, and shift the weights used for paying,
 * discarding and keeping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using ChoseCardType = sanjuan.Player.ChoseCardType;

namespace sanjuan
{
	public class AIPlayerHardWithState : AIPlayerStupid
	{
		public enum Trigger
		{
			CHECK,
			PRE_CHOOSE_CARDS,
			PRE_CHOOSE_PHASE
		}

		public enum State
		{
			NORMAL,
			KEEP_TACTIC,
			QUICK_FINISH,
			SEARCH_FOR_6,
			TRIUMPHBOGEN
		}

		/// <summary>
		/// Deposit compares RandomHelper.next() against this value; when the hand is within its
		/// limit, cards are deposited only if the draw exceeds it.
		/// </summary>
		public const float DEPOSIT_SKIP_PROB = 1f;
		public const float BUILD_SKIP_PROB = 0f;
		public const float QUICK_FINISH_ROUND_LIMIT = 4f;
		public const float DONT_BUILD_CARD_BELOW_THIS_TOTAL_CARD_VALUE = 0f;
		/// <summary>
		/// howUsefullIsCard adds this to the rating of a preferred card, so a preferred card rated
		/// 5 counts as 105.
		/// </summary>
		public const float PREFERRED_CARDS_TOTAL_VALUE_CHANGE = 100;
		/// <summary>
		/// Discard and PayWith weigh a card as TOP_WEIGHT minus its usefulness, so less useful
		/// cards get larger weights; kept and protected cards use 0 or TOP_WEIGHT directly.
		/// </summary>
		public const float TOP_WEIGHT = 1000;

		/// <summary>
		/// chooseCards sets this just before firing PRE_CHOOSE_CARDS and sets it back to null right
		/// after; hasOrCanGetCard reads it.
		/// </summary>
		public ChooseCardsRequest currentChooseCardsRequest;
		public ChoosePhaseRequest currentChoosePhaseRequest;

		private FiniteStateMachine<State, Trigger> stateMachine = new FiniteStateMachine<State, Trigger>();
		private bool ignoreEnemies;
		private CardsStatistics handStatistics = new CardsStatistics();

		/// <summary>
		/// Zunfthalle or Rathaus cards in hand that check has chosen to build. While the list is
		/// non-empty, enemies are ignored in phase rating and Build picks only these cards.
		/// </summary>
		List<Card> preferredCards = new List<Card>();

		public AIPlayerHardWithState()
		{
			init();
		}

		protected void init()
		{
			// These cast delegates are assigned through the type name, so they are shared by every
			// instance of this closed generic type and are rewritten by each constructor.
			FiniteStateMachine<State, Trigger>.castStateEnum2Int = (State x) =>
			{
				return (int)x;
			};
			FiniteStateMachine<State, Trigger>.castStateInt2Enum = (int x) =>
			{
				return (State)x;
			};
			FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = (Trigger x) =>
			{
				return (int)x;
			};
			FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = (int x) =>
			{
				return (Trigger)x;
			};
			// CHECK moves NORMAL to QUICK_FINISH when few rounds remain and this player leads, and
			// moves QUICK_FINISH back to NORMAL once it no longer leads.
			stateMachine.addTransition(State.NORMAL, Trigger.CHECK, () =>
			{
				return isQuickFinishNeeded();
			}, () =>
			{
			}, State.QUICK_FINISH);
			stateMachine.addTransition(State.QUICK_FINISH, Trigger.CHECK, () =>
			{
				return !isWinner();
			}, () =>
			{
			}, State.NORMAL);
			foreach (State state in Enum.GetValues(typeof(State)))
			{
				stateMachine.addStateEnterAction(state, () =>
				{
					Log.instance().writeWarning("AI", string.Format("{0} enters state {1}", player != null ? player.name : "?", state));
				});
			}
			// Starting in NORMAL means the first check can only switch to QUICK_FINISH.
			stateMachine.start(State.NORMAL);
		}

		void check()
		{
			if (player != null && game != null)
			{
			// Card ages must be updated first because the ageInRounds calls below read them.
			handStatistics.notifyCards(player.hand.cards, game.roundCounter);
			}

			// build big buildings first and keep until done
			List<CardDefinition.Type> bigBuildings = new List<CardDefinition.Type>{ CardDefinition.Type.Zunfthalle, CardDefinition.Type.Rathaus };
			int desiredMaxAgeInRounds = 3;
			// Big buildings are considered only once at least four cards are in play. Each one in
			// hand and not yet in play becomes preferred while it is young, for example at age 2,
			// and is dropped once its age passes 3, for example at age 4.
			if (player.playArea.cards.Count >= 4)
			{
				foreach (Card card in player.hand.cards)
				{
					if(bigBuildings.Contains(card.type)) 
					{
						if (!player.hasInPlay(card.type))
						{
							int ageInRounds = handStatistics.ageInRounds(card.type, game.roundCounter);
							if (preferredCards.Contains(card))
							{
								if (ageInRounds > desiredMaxAgeInRounds)
								{
									preferredCards.Remove(card);
									Log.instance().writeWarning("AI", string.Format("remove preferred card {0} age={1}", card, ageInRounds));
								}
							}
							else if (ageInRounds <= desiredMaxAgeInRounds && (stateMachine.state != State.QUICK_FINISH))
							{
								preferredCards.Add(card);
								Log.instance().writeWarning("AI", string.Format("new preferred card {0}", card));
							}
						}
					}
				}
			}
			// remove preferred cards not on hand
			foreach(Card card in preferredCards.ToList())
			{
				if(!player.hand.cards.Contains(card))
				{
					preferredCards.Remove(card);
					Log.instance().writeWarning("AI", string.Format("remove preferred card {0} not on hand anymore", card));
				}
			}

			// Recomputed on every check, so it tracks whether the preferred list is currently
			// empty.
			ignoreEnemies = preferredCards.Count > 0;
			stateMachine.notifyTrigger(Trigger.CHECK);
		}

		// game aware helpers
		public bool isWinner()
		{
			return game.calculateWinner() == player;
		}

		public bool isQuickFinishNeeded()
		{
			return RatingCard.roundsToCome(game) <= QUICK_FINISH_ROUND_LIMIT && isWinner();
		}

		public bool isLateGame()
		{
			return RatingCard.roundsToCome(game) <= 5;
		}

		protected List<Card> calculateWhichCardsToPayWith(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, List<CardDefinition.Type> tryToKeepThese)
		{
			List<Card> cardsToPayWith = new List<Card>();
			cardsToPayWith.AddRange(fromCards);

			// evaluate card on top cards and black market production cards in order to avoid using them

			Dictionary<Card, float> blackMarketProductionCardWeights = new Dictionary<Card, float>();
			// Production cards that hold a good are taken out of the normal pool and get their own
			// weight: TOP_WEIGHT for an Indigokueperei when no Markthalle is in play, otherwise 0.
			foreach (Card c in fromCards.Where(c => c.isProductionCard() && c.cardOnTop != null))
			{
				float weight = 0;
				if(!player.hasInPlay(CardDefinition.Type.Markthalle) && c.type == CardDefinition.Type.Indigokueperei)
				{
					weight = TOP_WEIGHT; // only use the last bit possible
				}
				blackMarketProductionCardWeights[c] = weight;
				cardsToPayWith.Remove(c);
			}

			// only sacrifice the most cheap cards
			while(blackMarketProductionCardWeights.Count > 2)
			{
				// Repeatedly drops the lowest-weighted entry, taking the first one found when
				// weights tie, until two remain. For example, goods on an Indigokueperei (1000)
				// and on two other cards (0, 0) leave the Indigokueperei and one of the others.
				// Dropped cards were already removed from cardsToPayWith, so they cannot be used
				// for payment.
				float min = blackMarketProductionCardWeights.Values.Min();
				Card first = blackMarketProductionCardWeights.Keys.Where(c => blackMarketProductionCardWeights[c] == min).First();
				blackMarketProductionCardWeights.Remove(first);
			}

			cardsToPayWith.AddRange(blackMarketProductionCardWeights.Keys);

			// Goods cards keep their fixed weight, protected types weigh 0, and every other card
			// weighs TOP_WEIGHT minus its discard usefulness.
			return pickWeighted(cardsToPayWith, maxAmountToChoose, c =>
			{
				if (blackMarketProductionCardWeights.ContainsKey(c))
				{
					return blackMarketProductionCardWeights[c];
				}
				if (tryToKeepThese.Contains(c.type))
				{
					return 0;
				}
				return TOP_WEIGHT - howUsefullIsCard(c, ChoseCardType.Discard);
			});
		}

		public bool hasOrCanGetCard(CardDefinition.Type cardType)
		{
			if (player.hasInHand(cardType))
			{
				return true;
			}

			// Besides the hand, a card counts as obtainable if the active Keep or WinKeep request
			// offers it.
			if (currentChooseCardsRequest.type == Player.ChoseCardType.Keep ||
				currentChooseCardsRequest.type == Player.ChoseCardType.WinKeep)
			{
				if (currentChooseCardsRequest.fromCards.Any(c => c.type == cardType))
				{
					return true;
				}
			}

			return false;
		}

		public float aproxNextIncome()
		{
			return RatingPhase.aproxNextMaxIncome(0, game, player);
		}

		protected List<Card> calculateWhichCardsToDiscard(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, List<CardDefinition.Type> tryToKeepThese)
		{
			return pickWeighted(fromCards, maxAmountToChoose, c =>
			{
				if (tryToKeepThese.Contains(c.type))
				{
					return 0;
				}
				return TOP_WEIGHT - howUsefullIsCard(c, ChoseCardType.Discard);
			});
		}

		protected List<Card> calculateWhichCardsToKeep(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, List<CardDefinition.Type> tryToKeepThese)
		{
			return pickWeighted(fromCards, maxAmountToChoose, c =>
			{
				if (tryToKeepThese.Contains(c.type))
				{
					return TOP_WEIGHT;
				}
				return howUsefullIsCard(c, ChoseCardType.Keep);
			});
		}

		protected int countCardsAboveLimit(IEnumerable<Card> cards, float limit, ChoseCardType chooseType)
		{
			return cards.Where(c =>
			{
				float rating = howUsefullIsCard(c, chooseType);
				return rating > limit;
			}).Count();
		}

		protected List<Card> calculateWhichCardsToBuild(int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards)
		{
			// how many cards are above limit?
			int availableCards = countCardsAboveLimit(fromCards, 0, ChoseCardType.Build);

			// If no card rates above 0, nothing is built. Note that a preferred card always gains
			// +100 from its rating.
			if (availableCards == 0)
			{
				// no card usefull enough for building
				return new List<Card>();
			}

			return pickWeighted(fromCards, maxAmountToChoose, c =>
			{
				return howUsefullIsCard(c, ChoseCardType.Build);
			});
		}

		private int phasesPerRound()
		{
			// Used below to compare against the number of phases already taken this round.
			if (game.players.Count == 4)
			{
				return 4;
			}
			return 3;
		}

		public override void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
		{
			check();

			// Work on a copy so that removing Baumeister leaves possiblePhases intact for the
			// cardsLeft count below.
			List<Effect.Phase> possiblePhasesIncludeFable = new List<Effect.Phase>(possiblePhases);
			Log.instance().write("AI", "XXXXXXXXXX PHASE " + this);
			currentChoosePhaseRequest = new ChoosePhaseRequest(possiblePhasesIncludeFable);
			stateMachine.notifyTrigger(Trigger.PRE_CHOOSE_PHASE);
			currentChoosePhaseRequest = null;

			// Forecasts the cards a Baumeister choice would offer, and the checks below look at
			// those cards.
			PhaseForecast.CatchNextChooseCards result = PhaseForecast.calculateCatchNextChooseCards(true, game, player, FSMFactory.Type.BAUMEISTER);
			if (
				stateMachine.state == State.QUICK_FINISH &&
				result.fromCards.Count > 0 &&
				possiblePhasesIncludeFable.Contains(Effect.Phase.Baumeister))
			{
				Log.instance().writeWarning("AI", "quick finish baumeister");
				resultCallback(Effect.Phase.Baumeister);
				return;
			}

			// With preferred cards, Baumeister is dropped if the forecast offers none of them and
			// another phase remains. Otherwise it is chosen outright whenever it is available.
			if (preferredCards.Count > 0)
			{
				IEnumerable<CardDefinition.Type> preferredTypes = preferredCards.Select(c => c.type);
				if (possiblePhasesIncludeFable.Count > 1 &&
					!result.fromCards.Any(c => preferredTypes.Contains(c.type)))
				{
					possiblePhasesIncludeFable.Remove(Effect.Phase.Baumeister); // try not to build other cards
				}
				else if(possiblePhasesIncludeFable.Contains(Effect.Phase.Baumeister))
				{
					resultCallback(Effect.Phase.Baumeister);
					return;
				}
			}

			int buildableCardsAboveLimit = countCardsAboveLimit(result.fromCards, DONT_BUILD_CARD_BELOW_THIS_TOTAL_CARD_VALUE, ChoseCardType.Build);
			// The Count > 1 guards ensure at least one phase survives, so
			// pickWeighted(...).First() always has something to return.
			if (possiblePhasesIncludeFable.Count > 1 && buildableCardsAboveLimit == 0)
			{
				possiblePhasesIncludeFable.Remove(Effect.Phase.Baumeister);
			}
			// in 5 player games only 4 cards are available --> switch to baumeister
			int cardsLeft = 5 - possiblePhases.Count;
			// cardsLeft is the number of the five phases no longer offered. For example, with 3
			// players and 4 phases offered, 1 < 3, so Baumeister counts as still possible if it is
			// offered.
			bool baumeisterStillPossible = cardsLeft < phasesPerRound() && possiblePhases.Contains(Effect.Phase.Baumeister);
			Effect.Phase chosen = pickWeighted(possiblePhasesIncludeFable, 1, p => howUsefullIsPhase(p, baumeisterStillPossible)).First();
			resultCallback(chosen);
		}

		List<CardDefinition.Type> tryToKeepThese()
		{
			List<CardDefinition.Type> tryToKeepThese = new List<CardDefinition.Type>();
			// In TRIUMPHBOGEN, the Statue, Reiter and Siegessaeule types not yet in play are
			// protected from paying and discarding. Preferred types are always protected.
			if (stateMachine.state == State.TRIUMPHBOGEN)
			{
				if (!player.hasInPlay(CardDefinition.Type.Statue))
				{
					tryToKeepThese.Add(CardDefinition.Type.Statue);
				}
				if (!player.hasInPlay(CardDefinition.Type.Reiter))
				{
					tryToKeepThese.Add(CardDefinition.Type.Reiter);
				}
				if (!player.hasInPlay(CardDefinition.Type.Siegessaeule))
				{
					tryToKeepThese.Add(CardDefinition.Type.Siegessaeule);
				}
			}

			tryToKeepThese.AddRange(preferredCards.Select(c => c.type));
			return tryToKeepThese;
		}

		public override void chooseCards(ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
		{
			check();

			Log.instance().write("AI", "XXXXXXXXXX CARDS " + type);
			currentChooseCardsRequest = new ChooseCardsRequest(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
			stateMachine.notifyTrigger(Trigger.PRE_CHOOSE_CARDS);
			currentChooseCardsRequest = null;

			// check and the PRE_CHOOSE_CARDS trigger run even when there is nothing to choose.
			if (maxAmountToChoose == 0 || fromCards.Count == 0)
			{
				resultCallback(new List<Card>(), SpecialAction.NOTHING);
				return;
			}

			switch (type)
			{
				case ChoseCardType.Produce:
					resultCallback(calculateWhichCardsToProduce(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
					return;

				case ChoseCardType.Sell:
					resultCallback(calculateWhichCardsToSell(minAmountToChoose, maxAmountToChoose, fromCards), SpecialAction.NOTHING);
					return;

				case ChoseCardType.PayWith:
					resultCallback(calculateWhichCardsToPayWith(minAmountToChoose, maxAmountToChoose, fromCards, tryToKeepThese()), SpecialAction.NOTHING);
					return;

				case ChoseCardType.Deposit:
					{
						int handSize = Rules.handCardLimit(player);
						// Cards are discarded whenever the hand exceeds Rules.handCardLimit,
						// whatever the random draw.
						if (player.countHandCards() > handSize || RandomHelper.next() > DEPOSIT_SKIP_PROB)
						{
							resultCallback(calculateWhichCardsToDiscard(minAmountToChoose, maxAmountToChoose, fromCards, tryToKeepThese()), SpecialAction.NOTHING);
						}
						else
						{
							resultCallback(new List<Card>(), SpecialAction.NOTHING);
						}
					}
					return;

				case ChoseCardType.Discard:
					resultCallback(calculateWhichCardsToDiscard(minAmountToChoose, maxAmountToChoose, fromCards, tryToKeepThese()), SpecialAction.NOTHING);
					return;

				case ChoseCardType.Keep:
					resultCallback(calculateWhichCardsToKeep(minAmountToChoose, maxAmountToChoose, fromCards, tryToKeepThese()), SpecialAction.NOTHING);
					return;

				case ChoseCardType.Build:
					// While any card is preferred, Build returns the first preferred card offered,
					// or nothing. Other cards are never built in that case.
					if (preferredCards.Count > 0)
					{
						IEnumerable<CardDefinition.Type> preferredTypes = preferredCards.Select(c => c.type);
						Card card = fromCards.Where(c => preferredTypes.Contains(c.type)).FirstOrDefault();
						if (card != null)
						{
							resultCallback(new List<Card> { card }, SpecialAction.NOTHING);
							return;
						}
						else
						{
							resultCallback(new List<Card>(), SpecialAction.NOTHING);
							return;
						}
					}

					if (RandomHelper.next() > BUILD_SKIP_PROB)
					{
						List<Card> validCards = new List<Card>(fromCards);

						resultCallback(calculateWhichCardsToBuild(minAmountToChoose, maxAmountToChoose, validCards.AsReadOnly()), SpecialAction.NOTHING);
					}
					else
					{
						resultCallback(new List<Card>(), SpecialAction.NOTHING);
					}
					return;

				default:
					base.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
					return;
			}
		}

		protected float approximateSellResult(Player player, int maxCardsToSell)
		{
			// Takes the approximate prices of full production cards and sums the largest
			// maxCardsToSell of them. For example, prices 1, 3, 2 with a limit of 2 give 3 + 2 =
			// 5. The parameter hides the player field.
			float[] prices = player.playArea.cards.Where(c => c.isFullProductionCard()).Select(c => game.getApproximatePrice(c.color)).ToArray();
			Array.Sort(prices); // small to big
			return Enumerable.Sum(Enumerable.Take(Enumerable.Reverse(prices), maxCardsToSell));
		}

		protected int howUsefullIsPhase(Effect.Phase phase, bool baumeisterStillPossible)
		{
			// The rating is scaled by 10 and truncated to an int, so 0.37 becomes 3. The last
			// argument tells RatingPhase whether Baumeister can no longer be taken.
			return (int)(RatingPhase.rate(phase, 0, game, player, ignoreEnemies, !baumeisterStillPossible) *10);
		}

		protected float howUsefullIsCard(Card card, ChoseCardType context)
		{
			float val = 0;
			// These three types always rate -1, so calculateWhichCardsToBuild never counts them as
			// worth building.
			if (card.type == CardDefinition.Type.Kran || card.type == CardDefinition.Type.Archiv || card.type == CardDefinition.Type.Schwarzmarkt)
			{
				val = -1; // dont build that (build special buildings in order to get a fine score in the end)
			}
			else if (player.hasInPlay(card.type) && card.color == CardDefinition.Color.Violet)
			{
				// A violet card whose type is already in play rates -100.
				val = -100;
			}
			else
			{
				// Other cards are rated by RatingCard using how many rounds the card has been
				// held, as tracked by handStatistics.
				int buildAgeInRounds = handStatistics.ageInRounds(card, game.roundCounter);
				val = RatingCard.rate(card.definition, 0, game, player, buildAgeInRounds);
			}
			if (preferredCards.Contains(card))
			{
				val += PREFERRED_CARDS_TOTAL_VALUE_CHANGE;
			}
			return val;
		}

		public override string ToString()
		{
			// choosePhase logs this summary of the state, the ignore-enemies flag and the
			// preferred cards.
			return string.Format("[state={0} ignoreEnemy={1} preferred={2}]", stateMachine.state, ignoreEnemies, preferredCards.contentToString<Card>());
		}
    }
}
