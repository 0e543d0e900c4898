/*
 * Holds one seat's state (hand and play area, role history, timeouts and AI settings) and passes
 * each decision on to the SelectCards, SelectPhase and UseBibliothekNow objects assigned to it.
 * chooseCards and choosePhase call their deciders directly, so those must be set before the game
 * asks that seat anything. The library question falls back to yes when no decider is set. deepCopy
 * builds a separate copy of the seat and its cards for working through positions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace sanjuan
{
	/** @brief a seat at the table: its hand, its buildings and who decides for it */
	public class Player
	{
		public enum ChoseCardType
		{
			Produce,
			Sell,
			PayWith,
			Deposit,
			Discard,
			Keep,
			Build,
			OverBuild,
			WinKeep,
			Show,
			Ship,
		}

		public enum Color
		{
			Blue,
			Red,
			Yellow,
			Green,
		}

		public enum Type
		{
			LocalHuman,
			RemoteHuman,
			RemoteAI,
			LocalAI,
		}

		public int id;
		public string name;
		public ListCardCollection hand = new ListCardCollection();
		public ListCardCollection playArea = new ListCardCollection();
		public Color color;
		public Type type;
		public bool gouverner;
		public bool alreadyUsedHisBibliothek;
		public int victoryPointsOverbuildByCrane;
		public List<Effect.Phase> lastChosenPhases = new List<Effect.Phase>();
		public float extendedTimeout = 60f;
		public float standartTimeout = 30f;
		public int aiImage;
		public AIPlayerFactory.Strength aiStrength;

		public SelectCards selectCards;
		public SelectPhase selectPhase;
		public UseBibliothekNow useBibliothekNow;

		public Player(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public int countHandCards()
		{
			return hand.cards.Count;
		}

		public bool hasInPlay(CardDefinition.Type type)
		{
			return playArea.has(type);
		}

		public bool hasInPlayAll(CardDefinition.Type[] types)
		{
			// An empty array gives true, since All holds for no elements.
			return types.All(hasInPlay);
		}

		public bool hasInHand(CardDefinition.Type type)
		{
			return hand.has(type);
		}

		public bool ownsCard(Card card)
		{
			return hand.cards.Contains(card) || playArea.cards.Contains(card);
		}

		/** @brief the library doubles the privilege once a round */
		public bool canActivateBibliothek()
		{
			// True only while a Bibliothek is in play and markBibliothekAsUsed has not yet been
			// called on this seat.
			return hasInPlay(CardDefinition.Type.Bibliothek) && !alreadyUsedHisBibliothek;
		}

		public void markBibliothekAsUsed()
		{
			alreadyUsedHisBibliothek = true;
		}

		public void resetInfluenceFlagOnCardsInPlayArea()
		{
			foreach (var card in playArea.cards)
			{
				// Card's setter ignores this while Card.isInfluenceMarkersActive is false, so a
				// reset during a what-if evaluation leaves the markers as they were.
				card.isInfluencingCurrentSituation = false;
			}
		}

		public bool isHuman()
		{
			return type == Type.LocalHuman || type == Type.RemoteHuman;
		}

		public bool isAi()
		{
			return type == Type.LocalAI || type == Type.RemoteAI;
		}

		public bool isLocal()
		{
			// The four types split two and two, so RemoteAI counts as both AI and remote.
			return type == Type.LocalHuman || type == Type.LocalAI;
		}

		public bool isRemote()
		{
			return !isLocal();
		}

		public void chooseCards(ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards,
		                        SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
		{
			selectCards.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
		}

		public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
		{
			selectPhase.choosePhase(possiblePhases, resultCallback);
		}

		/** @brief a seat with no one to ask (the AIs) uses its library at once */
		public void chooseUseBibliothekNow(ChooseUseBibliothekNowResult resultCallback)
		{
			if (useBibliothekNow == null)
			{
				resultCallback(true);
				return;
			}
			useBibliothekNow.chooseUseBibliothekNow(resultCallback);
		}

		public Player deepCopy()
		{
			// The constructor sets only id and name, and the lines below do not copy the three
			// deciders, so the copy has none until they are assigned.
			var copy = new Player(id, name);
			// Each card goes through Card.deepCopy, with its good and the cards below it, so
			// moving cards on the copy leaves this seat's cards unchanged.
			copy.hand.cards.AddRange(hand.cards.Select(c => c.deepCopy()));
			copy.playArea.cards.AddRange(playArea.cards.Select(c => c.deepCopy()));
			copy.color = color;
			copy.type = type;
			copy.gouverner = gouverner;
			copy.alreadyUsedHisBibliothek = alreadyUsedHisBibliothek;
			copy.victoryPointsOverbuildByCrane = victoryPointsOverbuildByCrane;
			// A new list, so phases added to the copy's history do not reach the original's.
			copy.lastChosenPhases = new List<Effect.Phase>(lastChosenPhases);
			copy.extendedTimeout = extendedTimeout;
			copy.standartTimeout = standartTimeout;
			copy.aiImage = aiImage;
			copy.aiStrength = aiStrength;
			return copy;
		}

		public override string ToString()
		{
			return string.Format("[player {0} {1} {2}]", id, name, type);
		}
	}
}
