/*
 * Plays a phase on a deep copy of the game and returns what the first card request to the given
 * player offered. That player's request is caught and left unanswered, and the other players
 * answer with as few cards as allowed. The real game is left alone, except that the
 * influence-marker flag on Card is switched off during the run and restored afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace sanjuan
{
	/** @brief foresees the first card choice a phase would ask of a player, by playing the phase on a copy of the game */
	public static class PhaseForecast
	{
		/** @brief catches the request it is asked and does not answer it, which stops the copied phase there */
		public class CatchNextChooseCards : SelectCards
		{
			public IList<Card> fromCards = new List<Card>();
			public int maxAmountToChoose;

			public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards,
			                        SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
			{
				// The request is copied and resultCallback is never called, so the copied phase
				// gets no answer here and goes no further.
				this.fromCards = new List<Card>(fromCards);
				this.maxAmountToChoose = maxAmountToChoose;
			}
		}

		/** @brief the other players choose as little as they may */
		private class ChooseLeast : SelectCards
		{
			public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards,
			                        SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
			{
				// Takes the first minAmountToChoose cards in the order offered; with a minimum of
				// 0 the list is empty.
				resultCallback(fromCards.Take(minAmountToChoose).ToList(), SpecialAction.NOTHING);
			}
		}

		public static CatchNextChooseCards calculateCatchNextChooseCards(bool hasPrivilege, Game game, Player player, Effect.Phase phase)
		{
			switch (phase)
			{
			case Effect.Phase.Aufseher:
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.AUFSEHER);
			case Effect.Phase.Baumeister:
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.BAUMEISTER);
			case Effect.Phase.Goldsucher:
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.GOLDSUCHER);
			case Effect.Phase.Haendler:
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.HAENDLER);
			case Effect.Phase.Ratsherr:
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.RATSHERR);
			default:
				// Any other phase is forecast with the round-start machine.
				return calculateCatchNextChooseCards(hasPrivilege, game, player, FSMFactory.Type.RUNDENANFANG);
			}
		}

		public static CatchNextChooseCards calculateCatchNextChooseCards(bool hasPrivilege, Game game, Player player, FSMFactory.Type type)
		{
			var catcher = new CatchNextChooseCards();
			bool markers = Card.isInfluenceMarkersActive;
			Card.isInfluenceMarkersActive = false;
			try
			{
				Game copy = game.deepCopy();
				Player me = copy.findPlayerById(player.id);
				var others = copy.players.Where(p => p != me).ToList();
				foreach (var other in others)
				{
					other.selectCards = new ChooseLeast();
				}
				me.selectCards = catcher;

				// With the privilege, or alone in the copy, the player starts the phase; otherwise
				// the first other player does, and the rest follow in the copy's player order.
				Player first = hasPrivilege || others.Count == 0 ? me : others[0];
				var rest = copy.players.Where(p => p != first).ToList();
				bool bibliothek = first == me && hasPrivilege && me.canActivateBibliothek();
				FSMFactory.create(0, type, copy, first, rest, bibliothek).start();
			}
			finally
			{
				// This runs in finally, so an exception inside the copied game does not leave the
				// markers switched off in the real game.
				Card.isInfluenceMarkersActive = markers;
			}
			// The catcher is read after start returns, so if the copied phase never asked this
			// player, fromCards stays empty and maxAmountToChoose stays 0.
			return catcher;
		}
	}
}
