using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace sanjuan
{
	/** @brief what a player may do besides choosing cards: go back, or use the crane */
	public enum SpecialAction
	{
		NOTHING,
		BACK,
		CRANE,
	}

	/** @brief where cards move from and to on the screen */
	public enum OutputCardPositions
	{
		DECK,
		HAND,
		SIDEHAND,
		TRASH,
	}

	public delegate void ChoseCardResult(IList<Card> chosenCards, SpecialAction specialAction);
	public delegate void ChoosePhaseResult(Effect.Phase chosenPhase);
	public delegate void ChooseUseBibliothekNowResult(bool useNow);
	public delegate bool CardSelector(Card card);

	/** @brief who decides which cards a player chooses */
	public interface SelectCards
	{
		void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards,
		                 SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback);
	}

	/** @brief who decides which role a player takes */
	public interface SelectPhase
	{
		void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback);
	}

	/** @brief who decides whether a player uses the library in this role */
	public interface UseBibliothekNow
	{
		void chooseUseBibliothekNow(ChooseUseBibliothekNowResult resultCallback);
	}
}
