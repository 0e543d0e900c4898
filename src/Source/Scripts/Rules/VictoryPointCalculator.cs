/*
 * Scores a player's play area in ordered steps. It adds printed building points, then the Kapelle,
 * Rathaus, Zunfthalle and Triumphbogen bonuses from each matching card's effect, then a Palast
 * bonus based on all of those. calculate returns only the total, while calculateDetails keeps
 * every step. The count of hand cards plus full production cards is reported separately and is not
 * part of the sum.
 */
using System;

namespace sanjuan {
	public static class VictoryPointCalculator {
		
		/// <summary>
		/// ToString merges the Rathaus, Zunfthalle and Triumphbogen steps into one line, and
		/// handcardResCount is never added into sum.
		/// </summary>
		public struct VictoryPointDetails {
			public int step0Buildings;
			public int step1Kapelle;
			public int step20Rathaus;
			public int step21Zunfthalle;
			public int step22Triumphbogen;
			public int step3Palast;
			public int handcardResCount;
			public int sum;

			public override string ToString() {
				return string.Format (
					"buildings: {0}\nkapelle: {1}\nanderes: {2}\npalast: {3}\nsumme: {4}\nhand+waren: {5}",
					step0Buildings, step1Kapelle, step20Rathaus+step21Zunfthalle+step22Triumphbogen,
					step3Palast, sum, handcardResCount);
			}
		}

		public static VictoryPointDetails calculateDetails(Player player) {

			VictoryPointDetails vpd = new VictoryPointDetails();

			vpd.step0Buildings = 0;

			player.playArea.visit(delegate(Card card) {
				vpd.step0Buildings += card.victoryPoints;
			});

			vpd.step1Kapelle = 0;
			player.playArea.visit(delegate(Card card) {
				if( card.type == CardDefinition.Type.Kapelle) {
					vpd.step1Kapelle += card.effect.calculateExtraVictoryPoints(player, card);
				}
			});
			// Points earned by overbuilding with the crane are booked under the Kapelle step
			// rather than the buildings step.
			vpd.step1Kapelle += player.victoryPointsOverbuildByCrane;


			vpd.step20Rathaus = 0;
			player.playArea.visit(delegate(Card card) {
				if( card.type == CardDefinition.Type.Rathaus) {
					vpd.step20Rathaus += card.effect.calculateExtraVictoryPoints(player, card);
				}
			});


			vpd.step21Zunfthalle = 0;
			player.playArea.visit(delegate(Card card) {
				if( card.type == CardDefinition.Type.Zunfthalle) {
					vpd.step21Zunfthalle += card.effect.calculateExtraVictoryPoints(player, card);
				}
			});


			vpd.step22Triumphbogen = 0;
			player.playArea.visit(delegate(Card card) {
				if( card.type == CardDefinition.Type.Triumphbogen) {
					vpd.step22Triumphbogen += card.effect.calculateExtraVictoryPoints(player, card);
				}
			});

			// This step has to run after the others because it reads their total. A total of 25
			// gives floor(6.25) = 6. findAny means a single Palast bonus is applied.
			CardCollection.CardFilter palastFinder = (Card c) => c.type == CardDefinition.Type.Palast;
			Card palast = player.playArea.findAny(palastFinder);
			if( palast != null) {
				int sum = vpd.step0Buildings + vpd.step1Kapelle + vpd.step20Rathaus + vpd.step21Zunfthalle + 
					vpd.step22Triumphbogen;
				vpd.step3Palast = (int)Math.Floor(sum/4.0);
			} else {
				vpd.step3Palast = 0;
			}


			vpd.sum = vpd.step0Buildings + vpd.step1Kapelle + vpd.step20Rathaus + vpd.step21Zunfthalle + 
				vpd.step22Triumphbogen + vpd.step3Palast ;

		
			int resourcesCount = 0;
			player.playArea.visit(delegate(Card card) {
				if( card.isFullProductionCard() ) {
					resourcesCount++;
				}
			});
			// Hand cards plus production cards that hold a resource; this is kept beside the
			// score, not inside it.
			vpd.handcardResCount = player.hand.cards.Count + resourcesCount;

			return vpd;
		}
		
		public static int calculate(Player player) {

			return calculateDetails(player).sum;
		}

	}
}
