/*
 * Base MonoBehaviour that turns game events into animated feedback and holds the game flow until
 * each animation has played. Every method in the GameOutput region wraps the caller's callback in
 * handleFinish. Most of them chain steps with CoroutineHelper.Concat and put that callback last,
 * so the game only continues after the animation, and later still if the game is paused. Phase
 * token GameObjects are shared state: they move between the phase table and the player displays.
 * Deck and trash counters are adjusted through broadcasts, and subclasses supply the play area,
 * sprite scales, main player and price display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using sanjuan;

	/// <summary>
	/// Abstract: a subclass supplies the play area, scales, main player and price handling that all
	/// animations below read.
	/// </summary>
	public abstract class CommonGameOutput :MonoBehaviour
	{
		/// <summary>
		/// Read for players, round number and id lookups; refreshAllPlayers and markPlayerActive
		/// tolerate it being null.
		/// </summary>
		public Game game;
		public InfoBarNew infoBarNew;
		/// <summary>
		/// spriteCardBackground is the sprite used for every flying card back in
		/// animateManyCardBackroundsMovement.
		/// </summary>
		public string spriteAufseher, spriteBaumeister, spriteGoldsucher, spriteHaendler, spriteRatsherr, spriteCardBackground;
		/// <summary>
		/// Sprite family used to choose the trash pile's top sprite from the type of the first
		/// discarded card.
		/// </summary>
		public CardSpriteDefines.SpriteType trashCardSpriteType;
		#region GIVEN BY CHILD

		protected abstract GraphicalPlayArea getPlayArea();

		protected abstract float getStandartAnimationCardSpriteScale();

		protected abstract float getStandartAnimationNonCardSpriteScale();

		protected abstract float getRoleTokenNormalScale();

		protected abstract float getRoleTokenAtPlayerScale();

		protected abstract Player getMainPlayer();

		/// <summary>
		/// The given action is the handleFinish wrapper from showPrices, so the subclass must
		/// invoke it once its display is done or the caller's callback never runs.
		/// </summary>
		protected abstract void _showPrices(PriceTable prices, Action originalFinished, bool really);

		/// <summary>
		/// Receives the handleFinish wrapper from hidePrices, with the same obligation to invoke it
		/// as _showPrices.
		/// </summary>
		protected abstract void _hidePrices(Action originalFinished, bool really);

		#endregion

		/// <summary>
		/// Multiplier applied to animation durations and delays, so larger means slower. Stored
		/// speed index 0..4 maps to 2, 1.5, 1, 0.5 and 0.25, and an unknown index keeps 1. The
		/// result is then scaled by GameManager.timeFactor. Example: index 3 with timeFactor 1
		/// gives 0.5, so a 1 s card flight takes 0.5 s.
		/// </summary>
		protected float getAnimFactor()
		{
			int paceIndex = StorageManager.getInstance().getIntValueWithDefault("animation_speed_setting", ApplicationDefines.SPEED_BUTTON_DEFAULT_VALUE);
			float factor = 1f;
			switch(paceIndex) {
				case 0:
					factor = 2f;
					break;
				case 1:
					factor = 1.5f;
					break;
				case 2:
					factor = 1f;
					break;
				case 3:
					factor = 0.5f;
					break;
				case 4:
					factor = 0.25f;
					break;
				default:
					break;
			}
			return factor * GameManager.timeFactor;
			
		}

		/// <summary>
		/// Endless polling loop that refreshes every player display about five times per second
		/// until Unity stops the coroutine.
		/// </summary>
		protected IEnumerator coUpdatePlayerDisplays()
		{
			while(true) {
				refreshAllPlayers();
				yield return new WaitForSeconds(0.2f);
			}
		}

		/// <summary>
		/// Returns at once when the object is already within 0.01 units of the target, which is
		/// what lets animateMovePhasesBack skip tokens already at home.
		/// </summary>
		protected IEnumerator animateGameObject(GameObject obj, Vector3 dst, float flyingTime)
		{
			if((obj.transform.position - dst).magnitude <= 0.01f) {
				yield break;
			}
			// The object is pushed to z = -200 and the tween aims at the same depth, so only x and
			// y visibly change during the flight.
			float depth = -200f; // to be safe
			Vector3 patchedDepthDst = dst;
			patchedDepthDst.z = depth;
			obj.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, depth);
			iTween.MoveTo(obj, iTween.Hash("x", patchedDepthDst.x, "y", patchedDepthDst.y, "z", patchedDepthDst.z, 
				"time", flyingTime, "easetype", iTween.EaseType.easeInCubic));
			// Polls every frame until iTween has brought the object within 0.01 of the
			// depth-patched target.
			while((obj.transform.position - patchedDepthDst).magnitude > 0.01f) {
				yield return null;
			}
			// patch to the exact position for the u.i. feedback
			obj.transform.position = dst;
		}

		/// <summary>
		/// Flies a temporary sprite from src to dst and destroys it after arrival; nothing
		/// persistent is moved.
		/// </summary>
		protected IEnumerator animateSpriteMovement(Vector3 src, Vector3 dst, string spriteName, float spriteScale, float initialDelay, float flyingTime, bool rotate)
		{
			if((src - dst).magnitude <= 0.01f) {
				yield break;
			}
			float depth = -200f; // +|- to be safe
			// iTween.RotateBy takes full turns, so this is a random spin between -1/6 and +1/6
			// turn (±60°). A random value of 0.5 gives no spin, 0 gives +60°.
			float rotation = 1f / 6f - UnityEngine.Random.value * 120f / 360f;
			src.z = depth;
			dst.z = depth;
			// The delay runs before the GameObject exists, so staggered cards only appear when
			// their turn comes.
			if(initialDelay > 0f) {
				yield return new WaitForSeconds(initialDelay);
			}

			// we need a transform for the tween to be applied to
			GameObject o = new GameObject();
			o.transform.position = src;
			BatchedSprite sprite = o.AddComponent<BatchedSprite>();
			sprite.resetSprite(spriteName);
			sprite.setScale(spriteScale);

			iTween.MoveTo(o, iTween.Hash("x", dst.x, "y", dst.y, "z", dst.z, 
				"time", flyingTime, "easetype", iTween.EaseType.easeInCubic));
			if(rotate) {
				iTween.RotateBy(o, iTween.Hash("x", 0f, "y", 0f, "z", rotation, 
					"time", flyingTime, "easetype", iTween.EaseType.easeInCubic));
			}
			if(o != null) {
				// The null check ends the wait if the object was destroyed elsewhere. The 0.1 s
				// destroy delay leaves the sprite visible briefly at its destination.
				while(o != null && (o.transform.position - dst).magnitude > 0.01f) {
					yield return null;
				}
				UnityEngine.Object.Destroy(o, 0.1f);
			}
			yield return null;
		}

		/// <summary>
		/// Marks the phase button as used and flies that phase's token to the player's next free
		/// role slot.
		/// </summary>
		protected IEnumerator animateChoosePhase(Player player, Effect.Phase phase, float duration)
		{
			int currentPhasePositionIndex = player.lastChosenPhases.Count;
			Messenger.Broadcast<Effect.Phase>("uiMarkPhaseButtonUsed", phase);

			// target
			PlayerDisplay playerDisplay = getPlayArea().getPlayerDisplay(player);
			int freeRoleSlot = playerDisplay.getNextFreeRoleSlot();
			Vector3 dst = playerDisplay.getRolePosition(freeRoleSlot);

			GameObject obj = getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase);
			Messenger.Broadcast<int>("sfxDrawCards", 1);
			yield return StartCoroutine(animateGameObject(obj, dst, duration));
			// Shrinking happens only after arrival, so the token flies at its table size.
			obj.GetComponent<BatchedSprite>().setScale(getRoleTokenAtPlayerScale());
		}

		/// <summary>
		/// Returns true for exactly the five listed phases and false for every other Effect.Phase.
		/// </summary>
		protected bool isMainPhase(Effect.Phase phase)
		{
			switch (phase) {
				case Effect.Phase.Aufseher:
				case Effect.Phase.Haendler:
				case Effect.Phase.Ratsherr:
				case Effect.Phase.Goldsucher:
				case Effect.Phase.Baumeister: 
				return true;
				default: 
				return false;
			}
		}

		/// <summary>
		/// Returns all five phase tokens to their table positions at once. Scales are reset first
		/// so they fly at table size.
		/// </summary>
		protected IEnumerator animateMovePhasesBack(float duration)
		{
			Effect.Phase[] phases = new Effect.Phase[]{Effect.Phase.Aufseher, Effect.Phase.Baumeister, Effect.Phase.Goldsucher, Effect.Phase.Haendler, Effect.Phase.Ratsherr};
			// adapt sprite size before moving back to their position
			float scale = getRoleTokenNormalScale();
			foreach(Effect.Phase phase in phases) {
				getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase).GetComponent<BatchedSprite>().setScale(scale);
			}
			// during the whole animation run separate animations for all main phases
			List<TaskManager.StatusToken> finishedTokens = new List<TaskManager.StatusToken>();
			foreach(Effect.Phase phase in phases) {
				Vector3 dst = getPlayArea().getPhaseTable().getNormalPhasePosition(phase);
				GameObject o = getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase);

				// Each token gets its own task so all flights run in parallel; the join below
				// waits for every one of them.
				finishedTokens.Add(TaskManager.startWithStatusToken(animateGameObject(o, dst, duration)));
				Messenger.Broadcast<int>("sfxDrawCards", 1);
			}
			yield return StartCoroutine(TaskManager.joinByToken(finishedTokens.ToArray()));
		} 

		/// <summary>
		/// Starts numberOfCards card-back flights in parallel, delaying card i by i * delay, and
		/// waits for all. Example: 3 cards, delay 0.1, flight 1 → the last card starts at 0.2 s and
		/// everything lands at about 1.2 s.
		/// </summary>
		protected IEnumerator animateManyCardBackroundsMovement(Vector3 src, Vector3 dst, int numberOfCards, float spriteScale, float delay, float flyingTime)
		{
			List<TaskManager.StatusToken> tokens = new List<TaskManager.StatusToken>();
			for(int i = 0; i < numberOfCards; i++) {
				tokens.Add(TaskManager.startWithStatusToken(animateSpriteMovement(src, dst, spriteCardBackground, spriteScale, i * delay, flyingTime, true)));
			}
			yield return StartCoroutine(TaskManager.joinByToken(tokens.ToArray()));
		}

		/// <summary>
		/// Each card flies from its own play-area position to the trash without being awaited. The
		/// method then waits one flight time before updating the pile, so the pile changes as the
		/// cards land. An empty list does nothing.
		/// </summary>
		public IEnumerator animateDiscardFromPlayArea(Player player, IList<Card> cards)
		{
			if(cards.Count > 0) {
				Messenger.Broadcast<int>("sfxDiscardCards", cards.Count);
				float flyingTime = 1f * getAnimFactor();
				for(int i = 0; i < cards.Count; i++) {
					Vector3 src = getPlayArea().getPlayerDisplay(player).getPositionOfCardInPlayArea(cards[i]);
					Vector3 dst = getPlayArea().getPosition(player, OutputCardPositions.TRASH);
					StartCoroutine(animateManyCardBackroundsMovement(src, dst, 1, getStandartAnimationCardSpriteScale(), 0f, flyingTime));
				}
				yield return new WaitForSeconds(flyingTime);
				// correct trash count and top sprite
				string spriteName = CardSpriteDefines.getSprite(trashCardSpriteType, cards[0].type);
				Messenger.Broadcast<string>("uiSetTrashTopSprite", spriteName); 
				changeDeckCardCount(OutputCardPositions.TRASH, cards.Count);
			}
		}

		/// <summary>
		/// Card backs are staggered by 0.1 and fly 1 time unit, both scaled by getAnimFactor. A
		/// count of zero or less does nothing.
		/// </summary>
		public IEnumerator animateMoveCards(Vector3 from, Vector3 to, int count)
		{
			if(count > 0) {
				float animFactor = getAnimFactor();
				Messenger.Broadcast<int>("sfxDrawCards", count);
				yield return StartCoroutine(animateManyCardBackroundsMovement(from, to, count, 
					getStandartAnimationCardSpriteScale(), 0.1f * animFactor, 1f * animFactor));
			}
		}

		/// <summary>
		/// Runs deck → hand through coMoveCards, which lowers the deck counter and fills the main
		/// player's hand fan.
		/// </summary>
		public IEnumerator animateDrawCards(Player player, IList<Card> cards)
		{
			yield return StartCoroutine(coMoveCards(player, cards, 
				OutputCardPositions.DECK, OutputCardPositions.HAND));
		}

		/// <summary>
		/// The deck counter drops before anything flies; with an empty list the delta is 0. One
		/// card back flies from the deck onto each listed building in parallel, and sfxProduce
		/// plays even when nothing was produced.
		/// </summary>
		public IEnumerator animateProduce(Player player, IList<Card> ontoThese)
		{
			changeDeckCardCount(OutputCardPositions.DECK, -ontoThese.Count);
			if(ontoThese.Count > 0) {
				Messenger.Broadcast<int>("sfxDrawCards", ontoThese.Count);
				float flyTime = 1f * getAnimFactor();
				Vector3 src = getPlayArea().getPosition(player, OutputCardPositions.DECK);
				foreach(Card ontoThis in ontoThese) {
					Vector3 dst = getPlayArea().getPlayerDisplay(player).getPositionOfCardInPlayArea(ontoThis);
					StartCoroutine(animateManyCardBackroundsMovement(src, dst, 1, 
						getStandartAnimationCardSpriteScale(), 0f,
						flyTime));
				}
				yield return new WaitForSeconds(flyTime);
			}
			Messenger.Broadcast("sfxProduce");
			yield return null;
		}

		/// <summary>
		/// Hand → trash through coMoveCards, which adjusts the trash counter. The top sprite is
		/// then set from the first card.
		/// </summary>
		protected IEnumerator animateDiscardCardsFromHand(Player player, IList<Card> cards)
		{
			if(cards.Count > 0) {
				Messenger.Broadcast<int>("sfxDiscardCards", cards.Count);
				yield return StartCoroutine(coMoveCards(player, cards, OutputCardPositions.HAND, OutputCardPositions.TRASH));
				string spriteName = CardSpriteDefines.getSprite(trashCardSpriteType, cards[0].type);
				Messenger.Broadcast<string>("uiSetTrashTopSprite", spriteName); 
			}
			yield return null;
		}

		/// <summary>
		/// Steps run strictly in order: resources leave the play area, payment cards leave the
		/// hand, the built card leaves the main hand fan, then its face sprite flies from the hand
		/// to dst without spin.
		/// </summary>
		protected IEnumerator animateBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Vector3 dst, IList<Card> playersHandPriorRemovingCards)
		{
			Vector3 src = getPlayArea().getPosition(player, OutputCardPositions.HAND);
			// Unlike the discard animations, the built card's face sprite is used here rather than
			// a card back.
			string spriteName = CardSpriteDefines.getSprite(CardSpriteDefines.SpriteType.IPHONE_NORMAL, buildThis);

			yield return StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				animateDiscardFromPlayArea(player, removeResource),
				animateDiscardCardsFromHand(player, removeFromHand),
				CoroutineHelper.Call(delegate {
					// remove cards from hands before source/destination positions of cards and delay those movements to get the animations right
					if(player == getMainPlayer()) {
						getPlayArea().removeCardsFromMainHandFan(removeFromHand);
					}
				}),
				CoroutineHelper.Call(delegate {
					Messenger.Broadcast<int>("sfxDrawCards", 1);
				}),
				CoroutineHelper.Call(delegate {
					if(player == getMainPlayer()) {
						getPlayArea().removeCardsFromMainHandFan(new List<Card>{ buildThis });
					}
				}),
				animateSpriteMovement(src, dst, spriteName, getStandartAnimationCardSpriteScale(), 0f, 1f * getAnimFactor(), false),	// build card
			}));
			// The build sound plays only after the card has reached its destination.
			Messenger.Broadcast("sfxBuild");
			yield return null;
		}

		#region Implements GameOutput

		public void produce(Player player, IList<Card> ontoThese, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				CoroutineHelper.Call(delegate {
					// The produced count is recorded before the animation, so achievements see it
					// even if the animation is long.
					AchievementValues.instance().cardsProducedInOneTurn(player, ontoThese.Count);
				}),
				animateProduce(player, ontoThese),
				CoroutineHelper.Call(finished)
			}));
		}

		public void drawCardsToHandAndRemoveResources(Player player, IList<Card> cards, IList<Card> removeResources, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// A trivial animation where the resource pile is discarded and the new cards grabbed
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				CoroutineHelper.Call(delegate {
					// Sold count equals the number of resource cards removed. Discard runs fully
					// before the new cards are drawn.
					AchievementValues.instance().cardsSoldInOneTurn(player, removeResources.Count);
				}),
				animateDiscardFromPlayArea(player, removeResources),
				animateDrawCards(player, cards),
				CoroutineHelper.Call(delegate {
					Messenger.Broadcast("sfxSell");
				}),
				CoroutineHelper.Call(finished)
			}));
		}

		/// <summary>
		/// The main player's fans are updated before positions are read; other players only get
		/// card-back flights.
		/// </summary>
		private IEnumerator coMoveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to)
		{
			if(player == getMainPlayer() && from == OutputCardPositions.SIDEHAND) {
				getPlayArea().removeCardsFromSideHandFan(cards);
			}
			if(player == getMainPlayer() && from == OutputCardPositions.HAND) {
				getPlayArea().removeCardsFromMainHandFan(cards);
			}
			Vector3 src = getPlayArea().getPosition(player, from);
			Vector3 dst = getPlayArea().getPosition(player, to);

			// Do not move the sprites when they would anyway go to the same position (no animation needed)
			if((src - dst).magnitude < 0.1f) {
				yield break;
			}

			// The source counter drops before the flight and the destination grows after landing,
			// so in-flight cards are in neither count.
			changeDeckCardCount(from, -cards.Count);
			yield return StartCoroutine(animateMoveCards(src, dst, cards.Count));
			changeDeckCardCount(to, cards.Count);

			// Cards join the destination fan only after the flight, so they appear where the card
			// backs land.
			if(player == getMainPlayer() && to == OutputCardPositions.SIDEHAND) {
				getPlayArea().addCardsToSideHandFan(cards);
			}
			if(player == getMainPlayer() && to == OutputCardPositions.HAND) {
				getPlayArea().addCardsToMainHandFan(cards);
			}
		}

		/// <summary>
		/// Only DECK and TRASH have counters; every other position is ignored. Example: (DECK, -3)
		/// broadcasts patchDeckCount -3.
		/// </summary>
		private void changeDeckCardCount(OutputCardPositions position, int delta)
		{
			if(position == OutputCardPositions.DECK) {
				Messenger.Broadcast<int>("patchDeckCount", delta);
			}
			if(position == OutputCardPositions.TRASH) {
				Messenger.Broadcast<int>("patchTrashCount", delta);
			}
		}

		public void moveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				coMoveCards(player, cards, from, to),
				CoroutineHelper.Call(finished)
			}));
		}

		/// <summary>
		/// No animation: the phase is broadcast and the callback runs at once, or once the pause
		/// ends.
		/// </summary>
		public void startPhase(Effect.Phase phase, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};

			Messenger.Broadcast<Effect.Phase>("startPhase", phase);
			finished();
		}

		public void notifyGouverner(Player player, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// The 2 s wait is fixed and not scaled by getAnimFactor. The callback is handed to the
			// info bar fade, so the game resumes only when fadeGouverner invokes it.
			Resources.UnloadUnusedAssets();
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				CoroutineHelper.Wait(2f),
				CoroutineHelper.Call(delegate {
					Messenger.Broadcast("sfxRundenwechsel");
				}),
				CoroutineHelper.Call(delegate {
					infoBarNew.fadeGouverner(2f, game.roundCounter, player.name, finished);
				}),
			}));
		}

		public void newRound(Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};

			foreach(Player p in game.players) {
				// Refreshes each player's in-play achievement values before the round continues.
				AchievementValues.instance().cardsInPlay(p, p.playArea.cards);
			}

			finished();
		}

		public void overBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Card overbuildThis, IList<Card> playersHandPriorRemovingCards, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};

			// The new card lands on the spot of the card being replaced, not on a free slot.
			Vector3 dst = getPlayArea().getPlayerDisplay(player).getPositionOfCardInPlayArea(overbuildThis);

			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				animateBuildCard(player, buildThis, removeFromHand, removeResource, dst, playersHandPriorRemovingCards),
				CoroutineHelper.Call(delegate {
					// Achievements are recorded after the animation, using the card's effective
					// costs.
					AchievementValues.instance().buildCard(player, buildThis, buildThis.effectiveCosts);
				}),
				CoroutineHelper.Call(delegate {
					AchievementValues.instance().craneUsed(player);
				}),
				CoroutineHelper.Call(finished)
			}));
		}

		public void buildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, IList<Card> playersHandPriorRemovingCards, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};

			// The free slot is computed before the animation starts, while the new card is not yet
			// in the play area.
			Vector3 dst = getPlayArea().getPlayerDisplay(player).getFreePositionForNextCard();
			// Count plus one includes the card being built, ahead of its arrival.
			Messenger.Broadcast<int>("numberOfBuildings", player.playArea.cards.Count + 1);
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				animateBuildCard(player, buildThis, removeFromHand, removeResource, dst, playersHandPriorRemovingCards),
				CoroutineHelper.Call(delegate {
					AchievementValues.instance().buildCard(player, buildThis, buildThis.effectiveCosts);
				}),
				CoroutineHelper.Call(delegate {
					AchievementValues.instance().cardsInPlay(player, player.playArea.cards);
				}),
				CoroutineHelper.Call(finished)
			}));
		}

		public void depositCards(Player player, Card depositOntoThis, IList<Card> cardsToDeposit, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};

			// let the cards fly to the chapel
			float animFactor = getAnimFactor();
			Vector3 src = getPlayArea().getPosition(player, OutputCardPositions.HAND);
			Vector3 dst = getPlayArea().getPlayerDisplay(player).getPositionOfCardInPlayArea(depositOntoThis);
			// Total below the card after this deposit. Example: 2 already below plus 3 deposited
			// records 5.
			AchievementValues.instance().cardsBelowChapel(player, depositOntoThis.cardCountBelow + cardsToDeposit.Count);
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				CoroutineHelper.Call(delegate {
					Messenger.Broadcast<int>("sfxDepositCards", cardsToDeposit.Count);
				}),
				// remove cards from hands before source/destination positions of cards and delay those movements to get the animations right
				CoroutineHelper.Call(delegate {
					if(player == getMainPlayer()) {
						getPlayArea().removeCardsFromMainHandFan(cardsToDeposit);
					}
				}),
				animateManyCardBackroundsMovement(src, dst, cardsToDeposit.Count, 
					getStandartAnimationCardSpriteScale(), 0.1f * animFactor,
					1f * animFactor), // carry cards to the chapel
				CoroutineHelper.Call(finished)
			}));
		}

		public void choosePhase(Player player, Effect.Phase phase, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// The token flight completes before the chosen phase is recorded for achievements.
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				animateChoosePhase(player, phase, 1f * getAnimFactor()),
				CoroutineHelper.Call(delegate {
					AchievementValues.instance().chosenPhase(player, phase);
				}),
				CoroutineHelper.Call(finished),
			}));
		}

		public void movePhasesBack(Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
		};
			float animFactor = getAnimFactor();
			// The first wait keeps the last chosen token visible at its player for one time unit
			// before all tokens fly home together.
			StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
				CoroutineHelper.Wait(1f * animFactor),
				animateMovePhasesBack(1f * animFactor),
				CoroutineHelper.Call(finished),
			}));
		}

		public void activePlayer(Player player, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// A different local human takes over. After a 1 s transition, the info bar asks for
			// confirmation before that human's view replaces the current main player.
			if(player.type == Player.Type.LocalHuman && getMainPlayer() != player) {
				string msg = Tr._("infobar_next_human", player.name);
				string buttonMsg = Tr._("button_next_human");
				StartCoroutine(CoroutineHelper.Concat(this, new IEnumerator[]{
					CoroutineHelper.Wait(1f), // transition required; otherwise we would already be on the "big overview" screen - which is a bit too heavy for it
					CoroutineHelper.Call(delegate {
						// The main player is switched inside this callback, and token positions
						// are rebuilt for the new layout. The caller's callback runs only from
						// here, after the info bar invokes it.
						infoBarNew.fadeNextPlayer(msg, buttonMsg, delegate {
							getPlayArea().switchMainPlayerTo(player);
							repositionPhaseTokens();
							Messenger.Broadcast<Player>("activePlayer", player);
							refreshAllPlayers();
							finished();
						});
					})
				}));
			} else {
				// For the current main player or a non-local player, the broadcast and refresh
				// happen immediately with no transition.
				Messenger.Broadcast<Player>("activePlayer", player);
				refreshAllPlayers();
				finished();
			}
		}

		/// <summary>
		/// Rebuilds token placement from game state without animation. All tokens are reset to
		/// table size and position, then each player's chosen phases are moved to role slots 0, 1,
		/// … in choice order at the at-player scale. The order matters: the home pass must come
		/// first so the player pass overrides it.
		/// </summary>
		protected void repositionPhaseTokens()
		{
			Effect.Phase[] phases = new Effect.Phase[]{
				Effect.Phase.Aufseher, Effect.Phase.Baumeister, Effect.Phase.Goldsucher, Effect.Phase.Haendler, Effect.Phase.Ratsherr
			};
			float scale = getRoleTokenNormalScale();
			foreach(Effect.Phase phase in phases) {
				getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase).GetComponent<BatchedSprite>().setScale(scale);
			}
			foreach(Effect.Phase phase in phases) {
				Vector3 dst = getPlayArea().getPhaseTable().getNormalPhasePosition(phase);
				GameObject obj = getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase);
				obj.transform.position = dst;
			}
			foreach(Player player in game.players) {
				for(int i = 0; i < player.lastChosenPhases.Count; i++) {
					Effect.Phase chosen = player.lastChosenPhases[i];
					PlayerDisplay playerDisplay = getPlayArea().getPlayerDisplay(player);
					Vector3 dst = playerDisplay.getRolePosition(i);
					GameObject obj = getPlayArea().getPhaseTable().getPhaseTokenGameObject(chosen);
					obj.transform.position = dst;
					obj.GetComponent<BatchedSprite>().setScale(getRoleTokenAtPlayerScale());
				}
			}
		}

		/// <summary>
		/// Nothing is shown for the first player; the callback runs at once, or once the pause
		/// ends.
		/// </summary>
		public void firstPlayerInPhase(Player firstPlayer, Effect.Phase phase, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			finished();
		}

		public void availablePhases(List<Effect.Phase> availablePhases, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// Forwards the list to listeners and finishes immediately.
			Messenger.Broadcast("availablePhases", availablePhases);
			finished();
		}

		public void startRound(int roundCounter, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			Messenger.Broadcast<int>("startRound", roundCounter);
			finished();

		}

		public void endRound(Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// Refreshes every player's in-play achievement values before broadcasting the end of
			// the round.
			foreach(Player p in game.players) {
				AchievementValues.instance().cardsInPlay(p, p.playArea.cards);
			}
			Messenger.Broadcast("endRound");
			finished();
		}

		public void gameEnd(Game game, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			foreach(Player p in game.players) {
				AchievementValues.instance().cardsInPlay(p, p.playArea.cards);
			}
			// Per-player values are updated before the game-end achievement check uses them.
			AchievementValues.instance().gameEnd(game);
			Messenger.Broadcast("gameEnd", game);
			finished();
		}

		public void startGame(Game game, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			Messenger.Broadcast("startGame", game);
			// We set this value in case the game is resumed, so the numbering is consecutive
			int maxBuildings = game.players.Select(p => p.playArea.cards.Count).Max();
			Messenger.Broadcast<int>("numberOfBuildings", maxBuildings);
			finished();
		}

		public void goldgrubeWin(Player player, bool isWinning, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			if(isWinning) {
				AchievementValues.instance().jackpotInGoldgrube(player);
			}
			// The second flag tells listeners whether the player is a local human.
			Messenger.Broadcast("goldgrubeWin", isWinning, player.type == Player.Type.LocalHuman);
			finished();
		}

		public void showPrices(PriceTable prices, Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			// Completion is left to the subclass, which receives the wrapped callback.
			_showPrices(prices, finished, really);
		}

		public void hidePrices(Action originalFinished, bool really)
		{
			Action finished = delegate {
				handleFinish(originalFinished);
			};
			_hidePrices(finished, really);
		}


		#endregion

		#region Implements player input requests
		

		/// <summary>
		/// Highlights only the requested player, refreshes the displays and starts that player's
		/// timer on their display.
		/// </summary>
		public void notifyRequestChoosePhase(Player player,  List<Effect.Phase> possiblePhases)
		{
			markPlayerActive(player);
			refreshAllPlayers();
			TimerManager.instance().startTimer(getPlayArea().getPlayerDisplay(player), player);
		}

		public void notifyRequestChooseCards(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions)
		{
			markPlayerActive(player);
			refreshAllPlayers();
			TimerManager.instance().startTimer(getPlayArea().getPlayerDisplay(player), player);
		}

		public void notifyRequestChooseUseBibliothekNow(Player player)
		{
			markPlayerActive(player);
			refreshAllPlayers();
			TimerManager.instance().startTimer(getPlayArea().getPlayerDisplay(player), player);
		}

		/// <summary>
		/// Broadcasts the chosen phase, refreshes the displays and stops the timer started by
		/// notifyRequestChoosePhase.
		/// </summary>
		public void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase)
		{
			Messenger.Broadcast<Player, Effect.Phase>("choosePhase", player, chosenPhase);
			refreshAllPlayers();
			TimerManager.instance().stopTimer(getPlayArea().getPlayerDisplay(player), player);

		}

		public void notifyDecisionChooseCards(Player player, IList<Card> chosenCards, SpecialAction specialAction) 
		{
			Messenger.Broadcast<Player, IList<Card>, SpecialAction>("chooseCards", player, chosenCards, specialAction);
			refreshAllPlayers();
			TimerManager.instance().stopTimer(getPlayArea().getPlayerDisplay(player), player);
		}

		/// <summary>
		/// No broadcast here; only a refresh and a timer stop.
		/// </summary>
		public void notifyDecisionChooseUseBibliothekNow(Player player, bool useNow)
		{
			refreshAllPlayers();
			TimerManager.instance().stopTimer(getPlayArea().getPlayerDisplay(player), player);
		}

		/// <summary>
		/// Also pushes each player's hand size to achievements. It runs on every call, including
		/// the 0.2 s polling loop.
		/// </summary>
		protected void refreshAllPlayers()
		{
			if(game != null && game.players != null) {
				foreach(Player p in game.players) {
					AchievementValues.instance().cardCountInHand(p, p.countHandCards());
					PlayerDisplay playerDisplay = getPlayArea().getPlayerDisplay(p);
					// in the test scene playerDisplay might be null
					if(playerDisplay != null) {
						playerDisplay.refresh();
					}
				}
			}
		}

		/// <summary>
		/// Exactly the matching display is set active and all others inactive; players without a
		/// display are skipped.
		/// </summary>
		protected void markPlayerActive(Player activePlayer)
		{
			if(game != null && game.players != null) {
				foreach(Player p in game.players) {
					PlayerDisplay playerDisplay = getPlayArea().getPlayerDisplay(p);
					// in the test scene playerDisplay might be null
					if(playerDisplay != null) {
						playerDisplay.isActive = activePlayer == p;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Inserts a waiting period when the game is paused, so one has time to read&interpret the currently showing animation
		/// </summary>
		private IEnumerator coContinueOnPauseEnd(Action finished)
		{
			// Polls each frame, so finished runs in the first frame after the pause ends.
			while(GameManager.isPaused()) {
				yield return null;
			}
			finished();
		}

		/// <summary>
		/// Callback gate for every GameOutput method. When not paused, finished runs synchronously
		/// inside the caller; otherwise it is deferred until the pause ends.
		/// </summary>
		private void handleFinish(Action finished) 
		{
			if(!GameManager.isPaused()) {
				finished();
			} else {
				StartCoroutine(coContinueOnPauseEnd(finished));
			}

		}


		/// <summary>
		/// Restores visuals for a resumed game. Each player's chosen tokens are placed directly
		/// into role slots in choice order and their buttons are marked used, as choosePhase would
		/// have done. A pending card choice refills the side-hand fan.
		/// </summary>
		public void resumeState(GameResumeConfig resumeConfig)
		{
			// Tokens are placed from resumeConfig.fsm.game, while the card lookups below use
			// this.game.
			foreach(Player player in resumeConfig.fsm.game.players) {
				int i = 0;
				// set role token display - is usually handled during player choice
				PlayerDisplay playerDisplay = getPlayArea().getPlayerDisplay(player);
				foreach(Effect.Phase phase in player.lastChosenPhases) {
					Messenger.Broadcast<Effect.Phase>("uiMarkPhaseButtonUsed", phase);
					// target
					Vector3 dst = playerDisplay.getRolePosition(i);
					GameObject obj = getPlayArea().getPhaseTable().getPhaseTokenGameObject(phase);
					obj.transform.position = dst;
					obj.GetComponent<BatchedSprite>().setScale(getRoleTokenAtPlayerScale());
					i++;
				}
			}
			if(resumeConfig.currentRequestedInput.type == CurrentRequestedInput.Type.CHOOSE_CARDS) {
				CurrentRequestedInput currentRequestedInput = resumeConfig.currentRequestedInput;
				Player player = game.findPlayerById(currentRequestedInput.playerId);
				// All cards to fromCards which does not belong the player
				List<Card> fromCards = currentRequestedInput.chooseCard_fromCards.Select(id => game.findCardById(id))
					.Where(card => !player.playArea.cards.Contains(card) && !player.hand.cards.Contains(card)).ToList();
				getPlayArea().addCardsToSideHandFan(fromCards);
			}
		}

	}
