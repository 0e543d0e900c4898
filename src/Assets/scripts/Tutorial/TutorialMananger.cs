/*
 * Runs a scripted tutorial on top of a live game. startTutorial fills a list of TutorialStep
 * objects, using one script for small phone screens and another for larger screens. It then starts
 * coWaitForEvents, which enters one step at a time and leaves it once the step's continue
 * condition lets the tutorial move on; Update forwards per-frame work to the current step. The
 * game hands its next action to handleFinish, and the coroutine runs that action only when the
 * current step lets play proceed. setupStartupConfig, arrangeDeck and setupAiPlayer set the seats,
 * the card order and the scripted choices of the computer players, and after the last step those
 * players are switched to the easy strength.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using sanjuan;

/// <summary>
/// One component per scene, reached through the static instance field. It owns the step list, the
/// coroutine that works through it, and the blocker objects it creates.
/// </summary>
public class TutorialMananger : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and reset to null in OnDestroy, so it is null before this component wakes and
	/// after it is destroyed.
	/// </summary>
	public static TutorialMananger instance;
	public GameObject prefabText;
	public GameObject prefabTextWithBackground;
	public GameObject prefabImage;
	public GameObject prefabArrow;
	public GameObject prefabHand;
	public GameObject prefabHandDouble;
	public GameObject prefabHandStatic;
	/// <summary>
	/// Counter raised by exactly one on each nextStep call. It is public, so Unity serializes it
	/// and other components can read it. startTutorial does not reset it.
	/// </summary>
	public int step = 0;
	protected string text;
	
	/// <summary>
	/// At most one pending game action, stored by handleFinish. coWaitForEvents clears this field
	/// before invoking the action, so the action may register the next one itself.
	/// </summary>
	Action currentFinishCallback = null;
	/// <summary>
	/// False from startTutorial until the coroutine has left its final step;
	/// isAllowedToStoreResumeInfos returns this value.
	/// </summary>
	bool resumeAllowed = false;

	/// <summary>
	/// The step that has been entered and not yet left. It is null before the coroutine first runs
	/// and after the final step is left. handleFinish treats null together with an empty steps list
	/// as the finished state.
	/// </summary>
	TutorialStep currentStep = null;
	/// <summary>
	/// Blocker objects created by block. This class owns them, and clearBlocks destroys them and
	/// empties the list.
	/// </summary>
	List<GameObject> blocks = new List<GameObject>();
	/// <summary>
	/// Steps still to run, in order. coWaitForEvents always takes index 0 and removes it, so the
	/// list shrinks by one each time a step is entered.
	/// </summary>
	List<TutorialStep> steps = new List<TutorialStep>();

	/// <summary>
	/// Unity runs Awake on every object of a loaded scene before any Start, so other components can
	/// use instance from their own Start methods.
	/// </summary>
	protected void Awake()
	{
		TutorialMananger.instance = this;	
	}

	protected void OnDestroy()
	{
		TutorialMananger.instance = null;	
	}
	
	private void _OnGUI()
	{
		GUI.Box(new Rect(Screen.width - 200, Screen.height - 50, 200, 50), string.Format("step={0}", step));
	}

	/// <summary>
	/// Wraps the card-selection delegate that the player holds at call time. The old delegate is
	/// captured in the closure. Each request is answered by the queue while it is not empty, and
	/// otherwise passed unchanged to the captured delegate. This must therefore run after the
	/// player's AI delegate is installed. Calling it twice chains the wrappers, and the second
	/// wrapper's fallback is then the first wrapper.
	/// </summary>
	private void prependSelectCardQueue(Player player, SelectCardFromQueue selectCardQueue)
	{
		// The delegate is read into a local before the field is overwritten. If the lambda read
		// player.selectCards instead, it would get the wrapper itself and call itself again on
		// every request.
		var aiSelectCards = player.selectCards;
		player.selectCards = new SelectCardsDelegate(new SelectCardsDelegate.ChooseCards(
		                                             (Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose,
		                                              ReadOnlyCollection<Card> fromCards,
		                                              SpecialAction[] possibleSpecialActions,
		                                              ChoseCardResult resultCallback) => {
			// The queue is checked on every request rather than once. Both branches receive the
			// same resultCallback, so the caller only learns which source answered from the
			// TUTORIAL log lines.
			if (selectCardQueue.isEmpty()) {
				Log.instance().write("TUTORIAL", "SELECT FROM AI");
				Log.instance().write("TUTORIAL", string.Format("type={0} cards={1}", type, fromCards.contentToString<Card>()));
				aiSelectCards.chooseCards(
					type,
					minAmountToChoose,
					maxAmountToChoose,
					fromCards,
					possibleSpecialActions,
					resultCallback
				);
			} else {
				Log.instance().write("TUTORIAL", "SELECT FROM QUEUE");
				selectCardQueue.chooseCards(
					type,
					minAmountToChoose,
					maxAmountToChoose,
					fromCards,
					possibleSpecialActions,
					resultCallback
				);
			}
		}));
	}

	/// <summary>
	/// Same wrapping as prependSelectCardQueue, but for phase choices. The previous selectPhase
	/// delegate is captured and becomes the fallback once the phase queue reports empty.
	/// </summary>
	private void prependSelectPhaseQueue(Player player, SelectPhaseFromQueue selectPhaseQueue)
	{
		var aiSelectPhase = player.selectPhase;
		player.selectPhase = new SelectPhaseDelegate(new SelectPhaseDelegate.ChoosePhase(
		                                             (List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) => {
			// The emptiness check runs per request. Once isEmpty reports true, this request and
			// every later one go to the captured delegate with the same list and callback.
			if (selectPhaseQueue.isEmpty()) {
				Log.instance().write("TUTORIAL", "SELECT FROM AI");
				Log.instance().write("TUTORIAL", string.Format("phase={0}", possiblePhases.contentToString<Effect.Phase>()));
				aiSelectPhase.choosePhase(
					possiblePhases,
					resultCallback
				);
			} else {
				Log.instance().write("TUTORIAL", "SELECT FROM QUEUE");
				selectPhaseQueue.choosePhase(
					possiblePhases,
					resultCallback
				);
			}
		}));
	}

	/// <summary>
	/// Gives the computer players scripted choices by seat index. Index 1 gets one queued card type
	/// and three queued phases; index 2 gets an empty card queue and three queued phases. Any other
	/// index, including 0, leaves the player unchanged. Because the wrappers keep the current
	/// delegates as fallbacks, call this after the player's AI delegates are assigned.
	/// </summary>
	public void setupAiPlayer(Player player, int i)
	{
		if (i == 1) {
			var selectCardQueue = new SelectCardFromQueue();
			// Only one card type is queued for this seat. Once the queue reports empty, card
			// choices fall through to the AI.
			selectCardQueue.addToQueue(CardDefinition.Type.Schmiede);
			prependSelectCardQueue(player, selectCardQueue);
			
			// Phases are added in the order in which they are to be offered as answers.
			var selectPhaseQueue = new SelectPhaseFromQueue();
			selectPhaseQueue.addToQueue(Effect.Phase.Goldsucher);
			selectPhaseQueue.addToQueue(Effect.Phase.Baumeister);
			selectPhaseQueue.addToQueue(Effect.Phase.Ratsherr);
			prependSelectPhaseQueue(player, selectPhaseQueue);
		}
		
		if (i == 2) {
			// An empty card queue makes every card request go straight to the AI. The wrapper
			// still writes the SELECT FROM AI log lines, so this seat's card choices show up in
			// the log as well.
			prependSelectCardQueue(player, new SelectCardFromQueue());
			
			// Goldsucher is added twice; each addToQueue call adds its own entry.
			var selectPhaseQueue = new SelectPhaseFromQueue();
			selectPhaseQueue.addToQueue(Effect.Phase.Ratsherr);
			selectPhaseQueue.addToQueue(Effect.Phase.Goldsucher);
			selectPhaseQueue.addToQueue(Effect.Phase.Goldsucher);
			prependSelectPhaseQueue(player, selectPhaseQueue);
		}
	}

	/// <summary>
	/// Pulls 24 chosen cards out of the deck and puts them at the front of deck.cards in a fixed
	/// order. Every card not picked follows in its previous order. Repeated types come from
	/// repeated calls, one card per call: Tabakspeicher and Indigokueperei three times each,
	/// Zuckermuehle four times, and Bibliothek, Aquaedukt, Brunnen, Schreinerei and Armenhaus twice
	/// each. Rathaus, Zunfthalle, Schmiede and Praefektur are asked for once. Adding these up gives
	/// 24.
	/// </summary>
	public void arrangeDeck(Deck deck)
	{
		// The searches are grouped by the order the cards take in the list below: three groups of
		// five, a fourth group of five and a last group of four.
		var library = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Bibliothek);
		var hall = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Rathaus);
		var tobacco = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Tabakspeicher);
		var guild = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Zunfthalle);
		var aquaduct = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Aquaedukt);
		
		var library2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Bibliothek);
		var smithy = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Schmiede);
		var tobacco2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Tabakspeicher);
		var fountain = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Brunnen);
		var carpentry = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Schreinerei);
		
		var sugarmill = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Zuckermuehle);
		var indigo = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Indigokueperei);
		var sugarmill2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Zuckermuehle);
		var aquaduct2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Aquaedukt);
		var prefect = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Praefektur);
		
		var tobacco3 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Tabakspeicher);
		var indigo2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Indigokueperei);
		var poor = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Armenhaus);
		var sugarmill3 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Zuckermuehle);
		var indigo3 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Indigokueperei);
		
		var fountain2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Brunnen);
		var carpentry2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Schreinerei);
		var sugarmill4 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Zuckermuehle);
		var poor2 = deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Armenhaus);
		
		// The order of this list is the final order of the first 24 entries. ToList copies the
		// combined sequence before deck.cards is cleared. A lazy Concat alone would read
		// deck.cards only after it had been cleared and partly refilled.
		var cards = new List<Card>() {
			library,
			hall,
			tobacco,
			guild,
			aquaduct,
			library2,
			smithy,
			tobacco2,
			fountain,
			carpentry,
			sugarmill,
			indigo,
			sugarmill2,
			aquaduct2,
			prefect,
			tobacco3,
			indigo2,
			poor,
			sugarmill3,
			indigo3,
			fountain2,
			carpentry2,
			sugarmill4,
			poor2,
		}.Concat(deck.cards).ToList();
		
		// Clear and AddRange reorder the existing list object in place rather than assigning a new
		// list, so every other reference to deck.cards sees the new order.
		deck.cards.Clear();
		deck.cards.AddRange(cards);
	}

	/// <summary>
	/// Raises the public step counter by one and logs the new value. Nothing here checks or limits
	/// the count.
	/// </summary>
	public void nextStep()
	{
		this.step++;
		Log.instance().write("TUTORIAL", "NEXT STEP: " + this.step);
	}

	/// <summary>
	/// Measures the visible world area by projecting the viewport corners (0,0) and (1,1) through
	/// the main camera. The height goes into the z component and y is left at 0. Example: corners
	/// at world (-5,-3) and (5,3) give (10, 0, 6).
	/// </summary>
	public Vector3 fullscreen()
	{
		var min = Camera.main.ViewportToWorldPoint(Vector3.zero);
		var max = Camera.main.ViewportToWorldPoint(Vector3.one);
		
		return new Vector3(max.x - min.x, 0, max.y - min.y);
	}

	/// <summary>
	/// Looks up a marker object by name and returns its world position. GameObject.Find only sees
	/// active objects. A missing name is logged and yields Vector3.zero, so a misnamed marker
	/// places its drawable at the world origin instead of throwing. The tutorial scripts call this
	/// while they build their steps, so the markers must exist and be active when startTutorial
	/// runs, not only when the step is entered.
	/// </summary>
	public Vector3 position(string name)
	{
		var go = GameObject.Find(name);
		if (go != null) {
			return go.transform.position;
		}
		
		Log.instance().writeError("TUTORIAL", string.Format("position {0} not found", name));
		return Vector3.zero;
	}

	/// <summary>
	/// Unity calls Start once before this component's first Update, so the step list and the
	/// coroutine are in place before Update forwards anything.
	/// </summary>
	private void Start()
	{
		startTutorial();
	}

	private void _Start()
	{
		steps = new List<TutorialStep>();
	}
	
	/// <summary>
	/// Forwards the per-frame update only to the step that is currently entered. Before the start
	/// and after the finish, currentStep is null and nothing is forwarded.
	/// </summary>
	void Update()
	{
		if (currentStep != null) {
			currentStep.update();
		}
	}

	/// <summary>
	/// Entry point for the game to hand over its next action. With no current step and an empty
	/// queue, the action runs at once and synchronously inside this call. Otherwise it is stored,
	/// and coWaitForEvents runs it on the first frame on which the then-current step's
	/// proceedInGame returns true. Example: if the game calls this while a touch-wait step is
	/// current, the action waits until that step, or a later one, allows play to proceed.
	/// </summary>
	public void handleFinish(Action finished)
	{
		// A null action is only logged here. Execution continues, and the null is either invoked
		// or stored below.
		if (finished == null) {
			Log.instance().writeError("TUTORIAL", "empty callback, this will lead nowhere");
		}

		// The duplicate is only logged. The new action then overwrites the stored one, and the
		// stored one is never invoked by this class.
		if (currentFinishCallback != null) {
			Log.instance().writeError("TUTORIAL", "duplicate finish callback");
		}

		// StartCoroutine runs coWaitForEvents up to its first yield, so once startTutorial
		// returns, currentStep is already set and actions are stored rather than run.
		if (currentStep == null && steps.Count == 0) {
			finished();
		} else {
			currentFinishCallback = finished;
		}
	}

	/// <summary>
	/// Works through the step queue. It takes the front step, enters it, and then once per frame
	/// passes any stored game action through when the step's proceedInGame allows it. When
	/// proceedInTutorial becomes true, it leaves the step and enters the next one on the same
	/// frame. The last step is handled after the loop so that the finish actions can run: clearing
	/// currentStep, switching the AI and allowing resume data to be stored.
	/// </summary>
	IEnumerator coWaitForEvents()
	{
		// Precondition: steps must hold at least one entry, because index 0 is read without a
		// check. startTutorial fills the list before starting this coroutine.
		currentStep = steps[0];
		steps.RemoveAt(0);
		currentStep.enter();
		
		// The loop runs only while more steps are queued. When the list empties, the step just
		// entered is the last one and is handled below.
		while (currentStep != null && steps.Count > 0) {
			// The yield comes before the condition check, so every step stays current for at least
			// one frame, even one whose condition is already met when it is entered.
			do {
				yield return null;
				
				// The two conditions are separate. A step may let the game's action through while
				// still holding the tutorial, or the reverse. An action this step does not release
				// stays stored and is tested again under the next step.
				if (currentFinishCallback != null && currentStep.continueCondition.proceedInGame()) {
					// The action is copied and the field cleared before the call, so an action
					// that calls handleFinish again registers cleanly and does not trigger the
					// duplicate log.
					var callback = currentFinishCallback;
					currentFinishCallback = null;
					callback();
				}
			} while (! currentStep.continueCondition.proceedInTutorial());
			
			if (currentStep != null) {
				currentStep.leave();
			}

			// The next step is entered on the same frame the previous one was left, so there is no
			// frame in which no step is current.
			currentStep = steps[0];
			steps.RemoveAt(0);
			currentStep.enter();
		}
		
		if (currentStep == null) {
			Log.instance().writeError("TUTORIAL", "processing broken");
		}

		// Same per-frame loop as above, for the final step. Game actions are still released here
		// until this step's tutorial condition holds.
		do {
			yield return null;
			
			if (currentFinishCallback != null && currentStep.continueCondition.proceedInGame()) {
				var callback = currentFinishCallback;
				currentFinishCallback = null;
				callback();
			}
		} while (! currentStep.continueCondition.proceedInTutorial());

		// currentStep becomes null before resumeAllowed is set. From here on, handleFinish runs
		// every action immediately, because the queue is also empty.
		currentStep.leave();
		currentStep = null;

		Log.instance().write("TUTORIAL", "finished");
		// From this point the two computer seats play with the normal easy strength instead of the
		// tutorial strength set in setupStartupConfig.
		replaceAiWithEasy();

		resumeAllowed = true;
	}
	
	/// <summary>
	/// Searches only the objects that root.childs() yields and returns the first whose name matches
	/// exactly. A null root, or no match, gives null.
	/// </summary>
	GameObject findChildByName(GameObject root, string childName)
	{
		if (root == null) {
			return null;
		}
		
		foreach (var p in root.childs()) {
			if (p.name == childName) {
				return p;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Yields every loaded object whose path string either equals path or matches path read as a
	/// regular expression. The match is an unanchored search, so "/player0/card0" also matches
	/// "/player0/card01" and that card's children. A trailing "$" ties the end of the path. Results
	/// are produced lazily, one per enumeration step.
	/// </summary>
	IEnumerable<GameObject> findByAbsolutePath(string path)
	{
		// Because this is an iterator, the Regex is only built when enumeration starts. A pattern
		// that is not valid therefore throws in the caller's foreach, not at this call.
		var rx = new Regex(path);
		
		// FindObjectsOfTypeAll also returns inactive objects. That is what lets
		// disableElements(false, ...) find objects it deactivated earlier, which GameObject.Find
		// could not. It also returns objects that are not in a scene, so each pattern should be
		// specific enough to select only the intended objects.
		var objs = Resources.FindObjectsOfTypeAll(typeof(Transform)) as Transform[];
		foreach (var obj in objs) {
			var objPath = obj.gameObject.pathToString();
			// Exact comparison comes first, so a path containing regex characters still matches
			// itself. Example: "/player0/card.*$" matches "/player0/card3" through the regex
			// branch.
			if (objPath == path || rx.IsMatch(objPath)) {
				yield return obj.gameObject;
			}
		}
	}

	/// <summary>
	/// Destroys every blocker made by block and empties the list. Each block call in the scripts is
	/// followed by a step that calls this once the phase has been chosen.
	/// </summary>
	void clearBlocks()
	{
		foreach (var obj in blocks) {
			Destroy(obj);
		}
		blocks.Clear();
	}
	
	/// <summary>
	/// For each matched object, creates a new root GameObject with a BlockTrigger that points at
	/// the BoxCollider found under it. The matched object itself is not changed. The blocker is
	/// kept in blocks until clearBlocks destroys it. One name may match several objects and then
	/// creates one blocker for each.
	/// </summary>
	void block(params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				if (p != null) {
					var boxCollider = p.findComponentDeep<BoxCollider>();
					var blocker = new GameObject();
					var trigger = blocker.AddComponent<BlockTrigger>();
					trigger.blockThis = boxCollider;
					trigger.passthroughDoubleClicks = true;
					blocks.Add(blocker);
				}
			}
		}
	}
	
	/// <summary>
	/// Switches every Collider found under each matched object on or off and logs each change. The
	/// objects stay active and visible; only their colliders change.
	/// </summary>
	void setTrigger(bool isEnabled, params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				if (p != null) {
					var colliders = p.enumComponentsDeep<Collider>();
					foreach (var collider in colliders) {
						Log.instance().write("TUTORIAL", "set collider " + isEnabled + " " + collider.gameObject.pathToString());
						collider.enabled = isEnabled;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Switches the tutorial mark on PrefCard and on TutorialMarker components of each matched
	/// object, and on both if both are present. Objects with neither component are skipped. Only
	/// the matched objects are affected, not their children.
	/// </summary>
	void setMarked(bool isVisible, params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				if (p != null) {
					if (p.GetComponent<PrefCard>() != null) {
						p.GetComponent<PrefCard>().setTutorialMarkVisible(isVisible);
					}
					if (p.GetComponent<TutorialMarker>() != null) {
						p.GetComponent<TutorialMarker>().setTutorialMarkVisible(isVisible);
					}
				}
			}
		}
	}

	/// <summary>
	/// Activates or deactivates each matched object together with all of its descendants.
	/// Deactivated objects can then only be found again through findByAbsolutePath, which this
	/// method also uses.
	/// </summary>
	void disableElements(bool isDisabled, params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				if (p != null) {
					p.SetActiveRecursively(!isDisabled);
				}
			}
		}
	}
	
	/// <summary>
	/// Flattens the groups into one array and calls the flat overload. A call with a single
	/// string[] argument binds to the flat overload directly.
	/// </summary>
	void hideElements(bool isHidden, params string[][] listGameObjectNames)
	{
		hideElements(isHidden, listGameObjectNames.SelectMany(x => x).ToArray());
	}

	/// <summary>
	/// Same flattening as the grouped hideElements, leading to the deep variant.
	/// </summary>
	void hideElementsDeep(bool isHidden, params string[][] listGameObjectNames)
	{
		hideElementsDeep(isHidden, listGameObjectNames.SelectMany(x => x).ToArray());
	}

	/// <summary>
	/// Applies hideElementHelper to every object that enumGameObjectsDeep yields for each match, so
	/// the match's subtree is hidden or shown along with it.
	/// </summary>
	void hideElementsDeep(bool isHidden, params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				foreach (var child in p.enumGameObjectsDeep()) {
					hideElementHelper(child, isHidden);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the tutorial play-area flag on every PlayerDisplay that FindObjectsOfType returns. That
	/// call sees only active objects, so an inactive display keeps its old flag.
	/// </summary>
	void hidePlayareas(bool isHidden)
	{
		var objs = FindObjectsOfType(typeof(PlayerDisplay));
		foreach (var obj in objs) {
			var display = (PlayerDisplay)obj;
			display.isTutorialHiddenPlayarea = isHidden;
		}
	}

	/// <summary>
	/// Changes only how an object is drawn: BatchedSprite, HandFan, Renderer and PrefCard, in that
	/// order, where present. Active state and colliders are left as they are, so a hidden object is
	/// not deactivated. Use disableElements or setTrigger for that.
	/// </summary>
	void hideElementHelper(GameObject o, bool isHidden)
	{
		if (o != null) {
			if (o.GetComponent<BatchedSprite>() != null) {
				o.GetComponent<BatchedSprite>().setVisible(!isHidden);
			}
			
			if (o.GetComponent<HandFan>() != null) {
				o.GetComponent<HandFan>().isVisible = !isHidden;
			}
			
			if (o.renderer != null) {
				o.renderer.enabled = !isHidden;
			}
			
			if (o.GetComponent<PrefCard>() != null) {
				o.GetComponent<PrefCard>().isVisible = !isHidden;
			}
		}
	}
	
	/// <summary>
	/// Hides or shows only the matched objects themselves. Children that are not matched by a
	/// pattern keep their state, unlike with hideElementsDeep.
	/// </summary>
	void hideElements(bool isHidden, params string[] gameObjectNames)
	{
		foreach (var gameObjectName in gameObjectNames) {
			foreach (var p in findByAbsolutePath(gameObjectName)) {
				hideElementHelper(p, isHidden);
			}
		}
	}
	
	/// <summary>
	/// Resets the resume flag and the step list, builds the script for the current screen size, and
	/// starts the coroutine. The list is cleared first so that steps from an earlier run are not
	/// queued again.
	/// </summary>
	public void startTutorial()
	{
		resumeAllowed = false;
		steps.Clear();
		
		// Both scripts append to steps and evaluate every position() call at this point.
		if (PlatformHelper.isSmallPhoneScreen()) {
			startTutorialIPhone();
		} else {
			startTutorialIPad();
		}
	
		// Runs until the coroutine's first yield, so the first step is entered before this method
		// returns.
		StartCoroutine(coWaitForEvents());
	}
	
	/// <summary>
	/// Builds the step list for larger screens. Steps with TutorialStepContinueConditionOnNothing
	/// wrap a one-off action between waiting steps. Drawables are built from positions looked up
	/// now. The lambdas given to Add are not run here but stored for TutorialStep to call. Several
	/// groups work in pairs that must stay together: block followed later by clearBlocks, setMarked
	/// true followed later by false, and an okButtonClickValid assignment followed later by reset
	/// to null.
	/// </summary>
	public void startTutorialIPad()
	{
		Debug.Log(">> Tutorial iPad init");
		
		// construct button path names
		var backButton = "/_UI/PrefButtonBack";
		// Shown by the cloaking step and hidden again at "show playarea".
		var fieldOverlay = "/PrefTutorialFieldOverlay";
		var phaseStuff = new string[] {
			"/_UI/PrefPhaseTable/Aufseher",
			"/_UI/PrefPhaseTable/Baumeister",
			"/_UI/PrefPhaseTable/Goldsucher",
			"/_UI/PrefPhaseTable/Haendler",
			"/_UI/PrefPhaseTable/Ratsherr",
		};
		var marketStuff = new string[] {
			"/_UI/PrefIPadPriceTable/PriceTableBackground",
			"/_UI/PrefIPadPriceTable/PriceTableForground",
			"/_UI/PrefIPadPriceTable/PriceTableForground/PriceTableBackground",
		};
		var cardDeckStuff = new string[] {
			"/_UI/PrefDeckSprite",
			"/_UI/PrefTrash",
		};
		var handFan = new string[] {
			"/_UI/PrefHandFan",
		};
		var playersAll = new string[] {
			"/player0",
			"/players_3",
		};
		// Regex paths. ".*" lets the opponent entries match any seat below players_3, and "$"
		// stops the match from reaching past the card or background object itself.
		var playersPlayarea = new string[] {
			"/player0/card.*$",
			"/player0/playAreaBackground$",
			"/players_3/.*/card.*$",
			"/players_3/.*/playAreaBackground$",
		};
		
		// cloaking
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, new string[] {
				fieldOverlay,
			}))
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// intro
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				marketStuff,
				phaseStuff,
				handFan,
			}))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_welcome")))
		);
		
		// explain deck
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(2))
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// show players
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElementsDeep(true, new string[][] {
				playersAll,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// hide playfield and hand
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
			.Add(() => hideElementsDeep(false, playersAll))
			.Add(() => hideElementsDeep(true, playersPlayarea))
			.Add(() => hidePlayareas(true))
			.Add(() => disableElements(true, handFan))
		);
		
		// show players (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
			.Add(() => hideElementsDeep(false, playersAll))
			.Add(() => hideElementsDeep(true, playersPlayarea))
			.Add(() => hidePlayareas(true))
			.Add((new TutorialStepDrawableArrow(position("leftTopLeft"), position("topLeft"))))
			.Add((new TutorialStepDrawableArrow(position("leftTop"), position("topRight"))))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_players")))
		);
		
		// show playarea
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElements(true, new string[] {
				fieldOverlay,
			}))
			.Add(() => hideElementsDeep(false, playersPlayarea))
			.Add(() => hidePlayareas(false))
			.Add((new TutorialStepDrawableArrow(position("leftTopLeft"), position("leftBottomLeft"))))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_buildings")))
		);

		// show playarea (step 2)
		string[] cards = {
			"/player0/card0",
			"/players_3/player1/card0",
			"/players_3/player2/card0",
		};
		// These paths have no "$", so children and any card whose index starts with 0 also receive
		// the mark if they carry a PrefCard or TutorialMarker.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, cards))
		);
		
		// show playarea (step 2.5) - AI1 detail
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailCard())
			.Add((new TutorialStepDrawableHand(position("enemyBuilding"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_card_detail")))
		);
		
		// Removes the marks once the detail card has been opened, so they are visible only during
		// that waiting step.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, cards))
		);
		
		// show detail
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableText(position("text1"), "tutorial_card_detail_costs")).setAnchor(TextAnchor.MiddleLeft))
			.Add((new TutorialStepDrawableArrow(position("t12"), position("t11"))))
			.Add((new TutorialStepDrawableText(position("text2"), "tutorial_card_detail_when")).setAnchor(TextAnchor.MiddleRight))
			.Add((new TutorialStepDrawableArrow(position("t21"), position("t22"))))
			.Add((new TutorialStepDrawableText(position("text3"), "tutorial_card_detail_what")).setAnchor(TextAnchor.MiddleRight))
			.Add((new TutorialStepDrawableArrow(position("t31"), position("t32"))))
			.Add((new TutorialStepDrawableText(position("text4"), "tutorial_card_detail_vp")).setAnchor(TextAnchor.MiddleLeft))
			.Add((new TutorialStepDrawableArrow(position("t42"), position("t41"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_detail_close")))
		);
		
		// inhibit back button
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setTrigger(false, backButton))
		);
		
		// show victory condition
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));

		// A touch step follows the one-second wait, so the arrow and text appear only after the
		// pause.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("sp2"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_victory_condition")))
		);
		
		// wait for next round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(6)));
		
		// hand fan - remove animation
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				// Re-activates the hand fan deactivated in the "hide playfield and hand" step.
				// Reactivation comes before the deep show, because both calls reach the fan only
				// through findByAbsolutePath.
				disableElements(false, handFan);
				hideElementsDeep(false, handFan);
			})
		);
		
		// open hand fan
		steps.Add(TutorialStep.create(new TutorialStepContinueOnOpenHand())
			.Add((new TutorialStepDrawableArrow(position("center"), position("handfan2"))))
			.Add((new TutorialStepDrawableHand(position("handfan"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards")))
		);
		
		// Stays current until the hand is closed again, with the same hand drawable used as in the
		// opening step.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnCloseHand())
			.Add((new TutorialStepDrawableHandStatic(position("center"))))
			.Add((new TutorialStepDrawableArrow(position("l2"), position("l1"))))
			.Add((new TutorialStepDrawableArrow(position("r1"), position("r2"))))
			.Add((new TutorialStepDrawableHand(position("handfan"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("top"), "tutorial_cards_close")))
		);
		
		// show phase table
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, phaseStuff))
		);
		// The step before showed only the five pieces themselves; this one also shows their
		// children.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(false, phaseStuff))
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("center"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_roles")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_roles_action")))
		);
		
		// select phase (step 1)
		string baumeisterButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister";
		// Exact paths of the five buttons. The block steps filter them by plain string equality,
		// so each taught button must be written exactly as it appears in this array.
		string[] phaseButtons = {
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Goldsucher",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Ratsherr",
		};
		
		// Blocks every phase button except Baumeister and marks that one. Example: four blockers
		// are created here, one per other button, and clearBlocks in the step after the phase
		// choice destroys them.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != baumeisterButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				baumeisterButton,
			}))
		);
		// A half-second pause before the choose-phase step begins.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(0.5f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_builder")))
		);
		// Runs right after the phase choice. Without it, the blockers would keep covering the
		// other phase buttons for the rest of the game.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {baumeisterButton});
			})
		);
		
		// select phase (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				// Checks the OK button until the step after the first card choice resets it.
				// Showing the popup and returning false refuses the click.
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					// Short-circuit order matters: First() runs only when Count is 1. Example: one
					// Tabakspeicher gives true; one other card, two cards or none gives the popup
					// and false.
					if (current.Count != 1 || current.First().type != CardDefinition.Type.Tabakspeicher) {
						PopupManager.showInformation("tutorial_builder_error", null);
						return false;
					}
					return true;
				};
			})
		);
		
		// select card (step 1)
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, cardDeckStuff))
		);
		// Waits 2.5 seconds after the deck objects are shown before asking for the card choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(2.5f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_choose")))
		);
		
		// Clears the validator right after the first card choice, so the following choice is not
		// checked against Tabakspeicher.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		
		// select card (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_discard", 800.0f)))
		);
		
		// gains
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(22)));
		// Touch step shown after the step condition above has been met, with an arrow from the
		// centre to the decks marker.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("decks"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_decks", 800.0f)))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(22)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_purples")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_enemies_building", 800.0f)))
		);
		// The same text as the previous step stays on screen while this step waits for its step
		// condition.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(23))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_enemies_building", 800.0f)))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(29)));
		
		// AI 1 events
		string[] archive = {
			"/players_3/player1/card1$",
		};
		// Marks the second card of the first opponent. The "$" keeps the mark off card10 and
		// similar paths.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, archive))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailCard())
			.Add((new TutorialStepDrawableHand(position("archive"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_card_archive", 800.0f)))
		);
		// Removes the mark as soon as the card detail has opened; the next step then waits for the
		// detail to close.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, archive))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_archive_close", 900.0f)))
		);
		
		// second round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(35)));
		// A short pause between reaching the step condition and the explanation.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_golddigger", 800.0f)))
		);

		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(43)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_councillor", 800.0f)))
		);
		
		// third round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(52)));
		// Waits for the next card choice with its explanation on screen.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_councillor_choose", 800.0f)))
		);
		
		// fourth round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(65)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_next_round", 800.0f)))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards_limit")))
		);
		// Waits for the step condition and then for a card choice that has no validator.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(84)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_pass", 800.0f)))
		);
		
		// fifth round - select phase
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(94)));
		// Same block, mark and clear pattern as for Baumeister, here leaving only Aufseher
		// clickable.
		string aufseherButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher";
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != aufseherButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				aufseherButton,
			}))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		// Sets the validator in the same step as the phase choice. It accepts only exactly two
		// selected cards: one or three gives the popup and false. It stays installed until the
		// step that waits for step 128 resets it.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_foreman", 800.0f)))
			.Add(() => {
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					if (current.Count != 2) {
						PopupManager.showInformation("tutorial_foreman_error", null);
						return false;
					}
					return true;
				};
			})
		);
		// Destroys the Aufseher blockers and removes the mark once the phase is chosen.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {aufseherButton});
			})
		);
		
		// explain card select (step 1)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_foreman_limit", 800.0f)))
		);
		
		// select cards
		string[] production = {
			"/player0/card0$",
			"/player0/card1$",
		};
		
		// These two card paths are unmarked again right after the next card choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, production))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_foreman_choose")))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, production))
		);
		
		// more gains
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(128))
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		// Two arrows share the start marker and point at two resource markers.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("res1"))))
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("res2"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_foreman_symbols", 900.0f)))
		);
		
		// select phase (step 1)
		string haendlerButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler";
		// Haendler becomes the only clickable phase button until clearBlocks in the step after the
		// choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != haendlerButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				haendlerButton,
			}))
		);
		// Shows the market objects only now. Since this uses hideElements, their children are not
		// affected.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, marketStuff))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_trader", 900.0f)))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {haendlerButton});
			})
		);
		
		// select phase (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(136)));
		// Validator for the Haendler choice: exactly two cards, otherwise the popup and false. It
		// is cleared by the step that waits for step 167.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					if (current.Count != 2) {
						PopupManager.showInformation("tutorial_trader_error", null);
						return false;
					}
					return true;
				};
			})
		);
		
		// explain market select
		string[] sales = {
			"/player0/card0$",
			"/player0/card1$",
		};

		// The same two card paths as production, marked again for this choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, sales))
		);

		// Explains the prices while waiting for the two-card choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableArrow(position("oli"), position("indigo"))))
			.Add((new TutorialStepDrawableArrow(position("oli"), position("tabak"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("oli"), "tutorial_trader_prizes")))
		);
		
		// max cards
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, sales))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards_usage")))
		);
		// Resets the Haendler validator when this step is entered, before the next card choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(167))
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("sideHand"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_councillor_hand")))
		);
		// Waits for the message condition named guiChoosePhaseOpen with the value true before the
		// phase details.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnMessage("guiChoosePhaseOpen", true)));
		
		// hide popup
		string popupbalken = "/_UI/PrefInfoBarNew";
		// Each of the five info-bar button paths is repeated here, and all are deactivated
		// together in the next step.
		string baumeisterbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister";
		string aufseherbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher";
		string haendlerbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler";
		string ratsherrbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Ratsherr";
		string goldsucherbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Goldsucher";
		// Deactivating the buttons, and not only hiding them, keeps them from being clicked while
		// the bar itself is drawn hidden.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => disableElements(true, new string[] {baumeisterbutton, aufseherbutton, haendlerbutton, ratsherrbutton, goldsucherbutton}))
			.Add(() => hideElementsDeep(true, new string[] {popupbalken}))
		);
		
		string goldsucherPiece = "/_UI/PrefPhaseTable/Goldsucher";
		string baumeisterPiece = "/_UI/PrefPhaseTable/Baumeister";
		string aufseherPiece = "/_UI/PrefPhaseTable/Aufseher";
		string haendlerPiece = "/_UI/PrefPhaseTable/Haendler";
		string ratsherrPiece = "/_UI/PrefPhaseTable/Ratsherr";
		// Marks all five phase pieces on the table, one setMarked call for each.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, new string[] {goldsucherPiece}))
			.Add(() => setMarked(true, new string[] {baumeisterPiece}))
			.Add(() => setMarked(true, new string[] {aufseherPiece}))
			.Add(() => setMarked(true, new string[] {haendlerPiece}))
			.Add(() => setMarked(true, new string[] {ratsherrPiece}))
		);

		// Waits until a phase card detail is opened.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailPhaseCard())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_roles_detail")))
		);
		
		// Removes the five marks, then the next step re-activates the buttons and shows the bar.
		// findByAbsolutePath can still reach the inactive buttons.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, new string[] {goldsucherPiece}))
			.Add(() => setMarked(false, new string[] {baumeisterPiece}))
			.Add(() => setMarked(false, new string[] {aufseherPiece}))
			.Add(() => setMarked(false, new string[] {haendlerPiece}))
			.Add(() => setMarked(false, new string[] {ratsherrPiece}))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => disableElements(false, new string[] {baumeisterbutton, aufseherbutton, haendlerbutton, ratsherrbutton, goldsucherbutton}))
			.Add(() => hideElementsDeep(false, new string[] {popupbalken}))
		);
		// Waits for the detail view to close before the last explanations.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_detail_close")))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("arrow"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_popup")))
		);
		// Last touch step before the back button is enabled again.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("menu"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_end", 800.0f)))
		);
		// Re-enables the back button disabled in the "inhibit back button" step. This is the last
		// step, so the coroutine's finish actions run once it has been left.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setTrigger(true, backButton))
		);
	}
	
	/// <summary>
	/// Builds the step list for small phone screens. It follows the same order and patterns as
	/// startTutorialIPad, with different paths and markers. There is no market object, opponents
	/// are matched by regex, and there are extra steps that open and close the opponent view around
	/// the archive card. The step that chooses Baumeister follows its block step directly, with no
	/// wait in between.
	/// </summary>
	public void startTutorialIPhone()
	{
		Debug.Log(">> Tutorial iPhone init");
		
		// construct button path names
		var fieldOverlay = "/PrefTutorialFieldOverlay";
		var backButton = "/_UI/PrefButtonBack";
		var phaseStuff = new string[] {
			"/_UI/PrefPhaseTable/Aufseher",
			"/_UI/PrefPhaseTable/Baumeister",
			"/_UI/PrefPhaseTable/Goldsucher",
			"/_UI/PrefPhaseTable/Haendler",
			"/_UI/PrefPhaseTable/Ratsherr",
		};
		// Empty here, so every hide call that includes it, including the market step later in this
		// script, does nothing for this group.
		var marketStuff = new string[] {};
		var cardDeckStuff = new string[] {
			"/_UI/PrefDeckSprite",
			"/_UI/PrefTrash",
		};
		var handFan = new string[] {
			"/_UI/PrefHandFan",
		};
		// "/opponent.+$" matches every path containing "/opponent" followed by at least one
		// character, which includes all objects below each opponent.
		var playersAll = new string[] {
			"/mainPlayer",
			"/opponent.+$",
		};
		// Opponent cards are matched through any opponent object name by ".+".
		var playersPlayarea = new string[] {
			"/mainPlayer/card.*$",
			"/opponent.+/card.*$",
		};
		
		// cloaking
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, new string[] {
				fieldOverlay,
			}))
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// intro
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				marketStuff,
				phaseStuff,
				handFan,
			}))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_welcome")))
		);
		
		// explain deck
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(2))
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				playersAll,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// show players
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElementsDeep(true, new string[][] {
				playersAll,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
		);
		
		// hide playfield and hand
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				cardDeckStuff,
				marketStuff,
				phaseStuff,
				handFan,
			}))
			.Add(() => hideElementsDeep(false, playersAll))
			.Add(() => hideElementsDeep(true, playersPlayarea))
			.Add(() => hidePlayareas(true))
			.Add(() => disableElements(true, handFan))
		);
		
		// show players (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(true, new string[][] {
				cardDeckStuff,
				marketStuff,
				phaseStuff,
			}))
			.Add(() => hideElementsDeep(false, playersAll))
			.Add(() => hideElementsDeep(true, playersPlayarea))
			.Add(() => hidePlayareas(true))
			.Add((new TutorialStepDrawableArrow(position("leftTopLeft"), position("topLeft"))))
			.Add((new TutorialStepDrawableArrow(position("leftTop"), position("topRight"))))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_players", 400.0f)))
		);
		
		// show playarea
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElements(true, new string[] {
				fieldOverlay,
			}))
			.Add(() => hideElementsDeep(false, playersPlayarea))
			.Add(() => hidePlayareas(false))
			.Add((new TutorialStepDrawableArrow(position("leftTopLeft"), position("leftBottomLeft"))))
			.Add((new TutorialStepDrawableHand(position("handCenterRight"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_buildings")))
		);

		// show playarea (step 2)
		string[] cards = {
			"/mainPlayer/card0",
			"/opponent.+/card0",
			"/opponent.+/card0",
		};
		// "/opponent.+/card0" has no "$", so card0 of every opponent, their children and cards
		// such as card01 receive the mark.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, cards))
		);
		
		// show playarea (step 2.5) - AI1 detail
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailCard())
			.Add((new TutorialStepDrawableHand(position("enemyBuilding"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_card_detail")))
		);
		
		// Removes the marks after the detail card has opened, matching step 611 of the other
		// script.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, cards))
		);
		
		// show detail
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableHand(position("handCenterUp"))))
			.Add((new TutorialStepDrawableText(position("text1"), "tutorial_card_detail_costs")).setAnchor(TextAnchor.MiddleLeft))
			.Add((new TutorialStepDrawableArrow(position("t12"), position("t11"))))
			.Add((new TutorialStepDrawableText(position("text2"), "tutorial_card_detail_when")).setAnchor(TextAnchor.MiddleRight))
			.Add((new TutorialStepDrawableArrow(position("t21"), position("t22"))))
			.Add((new TutorialStepDrawableText(position("text3"), "tutorial_card_detail_what")).setAnchor(TextAnchor.MiddleRight))
			.Add((new TutorialStepDrawableArrow(position("t31"), position("t32"))))
			.Add((new TutorialStepDrawableText(position("text4"), "tutorial_card_detail_vp")).setAnchor(TextAnchor.MiddleLeft))
			.Add((new TutorialStepDrawableArrow(position("t42"), position("t41"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_detail_close", 800.0f)))
		);
		
		// inhibit back button
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setTrigger(false, backButton))
		);
		
		// show victory condition
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		// Uses the centerRight marker where the other script uses center.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("centerRight"), position("sp2"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("centerRight"), "tutorial_victory_condition")))
		);
		
		// wait for next round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(6)));
		
		// hand fan - remove animation
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				// Reactivation before showing, for the same reason as in the other script.
				disableElements(false, handFan);
				hideElementsDeep(false, handFan);
			})
		);
		
		// open hand fan
		steps.Add(TutorialStep.create(new TutorialStepContinueOnOpenHand())
			.Add((new TutorialStepDrawableArrow(position("center"), position("handfan2"))))
			.Add((new TutorialStepDrawableHand(position("handfan"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards")))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnCloseHand())
			.Add((new TutorialStepDrawableHandStatic(position("center"))))
			.Add((new TutorialStepDrawableArrow(position("l2"), position("l1"))))
			.Add((new TutorialStepDrawableArrow(position("r1"), position("r2"))))
			.Add((new TutorialStepDrawableHand(position("handfan"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("top"), "tutorial_cards_close")))
		);
		
		// show phase table
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, phaseStuff))
		);
		// The arrow runs from leftTop to left, and the text shares leftTop.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add(() => hideElementsDeep(false, phaseStuff))
			.Add((new TutorialStepDrawableArrow(position("leftTop"), position("left"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_roles")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_roles_action")))
		);
		
		// select phase (step 1)
		string baumeisterButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister";
		string[] phaseButtons = {
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Goldsucher",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler",
			"/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Ratsherr",
		};
		
		// Four blockers are created, for every phase button except Baumeister.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != baumeisterButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				baumeisterButton,
			}))
		);
		// Begins waiting for the phase choice immediately after the blockers are placed.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_builder")))
		);
		// Destroys the blockers and removes the Baumeister mark once the phase is chosen.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {baumeisterButton});
			})
		);
		
		// select phase (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				// Same one-Tabakspeicher rule as in the other script. It is reset in the step
				// after the first card choice.
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					// Count is checked before First(), so an empty selection never reaches
					// First().
					if (current.Count != 1 || current.First().type != CardDefinition.Type.Tabakspeicher) {
						PopupManager.showInformation("tutorial_builder_error", null);
						return false;
					}
					return true;
				};
			})
		);
		
		// select card (step 1)
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, cardDeckStuff))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(2.5f)));
		// Adds an arrow to the tabakspeicher marker that the other script does not have.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("tabakspeicher"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_choose")))
		);
		
		// Clears the validator so the next card choice is not checked.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		
		// select card (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_discard", 800.0f)))
		);
		
		// gains
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(22)));
		// Uses its own text key and the handfan2 marker for the decks explanation.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("handfan2"), position("decks"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_decks_iphone")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(22)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_purples")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_enemies_building")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(23))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_enemies_building")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(29)));
		
		// opponent detail
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		// Extra step for this layout: waits until the opponent view is opened.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnEnemyOpen())
			.Add((new TutorialStepDrawableHand(position("enemyCards"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("leftTop"), "tutorial_iphone_enemy_detail")))
		);
		
		// AI 1 events
		string[] archive = {
			"/_UI/PrefIPhoneOpponentPlayArea/Card_Schmiede",
		};
		// The archive card is addressed by its fixed UI path in the opponent play area, not by
		// player and card index.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, archive))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailCard())
			.Add((new TutorialStepDrawableHand(position("archive"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_card_archive")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, archive))
		);
		// Closing the card detail is one step; closing the opponent view is the next.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_archive_close", 800.0f)))
		);
		// Waits until the opponent view is closed before the second-round steps.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnEnemyClose())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_detail_close")))
		);
		
		// second round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(35)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_golddigger")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(43)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_councillor")))
		);
		
		// third round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(52)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_councillor_choose")))
		);
		
		// fourth round
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(65)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_next_round")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards_limit")))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(84)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_builder_pass")))
		);
		
		// fifth round - select phase
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(94)));
		// Same Aufseher pattern as in the other script.
		string aufseherButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher";
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != aufseherButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				aufseherButton,
			}))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		// The validator is set in the same step as the phase choice and cleared when step 128 is
		// reached.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_foreman")))
			.Add(() => {
				// Only the count is checked. Example: two cards give true; one or three give the
				// popup and false.
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					if (current.Count != 2) {
						PopupManager.showInformation("tutorial_foreman_error", null);
						return false;
					}
					return true;
				};
			})
		);
		// Destroys the Aufseher blockers and removes the mark once the phase is chosen.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {aufseherButton});
			})
		);
		
		// explain card select (step 1)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_foreman_limit")))
		);
		
		// select cards
		string[] production = {
			"/mainPlayer/card0$",
			"/mainPlayer/card1$",
		};
		
		// Marks the first two cards of the main player for the production choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, production))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_foreman_choose")))
		);
		
		// Unmarks them right after that choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, production))
		);
		
		// more gains
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(128))
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("res1"))))
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("res2"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_foreman_symbols")))
		);
		
		// select phase (step 1)
		string haendlerButton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler";
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => block(phaseButtons.Where(b => b != haendlerButton).ToArray()))
			.Add(() => setMarked(true, new string[] {
				haendlerButton,
			}))
		);
		// marketStuff is empty in this script, so this step only passes through.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => hideElements(false, marketStuff))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChosePhase())
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_trader")))
		);
		// Destroys the Haendler blockers and removes the mark after the choice.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				clearBlocks();
				setMarked(false, new string[] {haendlerButton});
			})
		);
		
		// select phase (step 2)
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(136)));
		// Validator for the Haendler choice; the step waiting for step 167 clears it.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => {
				GameLoop.instance.okButtonClickValid = () => {
					var current = SelectionManager.instance.getCurrentSelection();
					if (current.Count != 2) {
						PopupManager.showInformation("tutorial_trader_error", null);
						return false;
					}
					return true;
				};
			})
		);
		
		// explain market select
		string[] sales = {
			"/mainPlayer/card0$",
			"/mainPlayer/card1$",
		};
		
		// The same two card paths are marked again for the sale.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, sales))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableArrow(position("handfan2"), position("indigo"))))
			.Add((new TutorialStepDrawableArrow(position("handfan2"), position("tabak"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("handfan2"), "tutorial_trader_prizes")))
		);
		
		// max cards
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, sales))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_cards_usage")))
		);
		// Resets the validator when the step is entered.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnStep(167))
			.Add(() => GameLoop.instance.okButtonClickValid = null)
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueOnChoseCards())
			.Add((new TutorialStepDrawableArrow(position("bottom"), position("sideHand"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_councillor_hand")))
		);
		// Waits for the guiChoosePhaseOpen message with the value true.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnMessage("guiChoosePhaseOpen", true)));
		
		// hide popup
		string popupbalken = "/_UI/PrefInfoBarNew";
		string baumeisterbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Baumeister";
		string aufseherbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Aufseher";
		string haendlerbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Haendler";
		string ratsherrbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Ratsherr";
		string goldsucherbutton = "/_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable/Goldsucher";
		// Deactivates the five info-bar buttons and hides the bar for the phase-detail
		// explanation.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => disableElements(true, new string[] {baumeisterbutton, aufseherbutton, haendlerbutton, ratsherrbutton, goldsucherbutton}))
			.Add(() => hideElementsDeep(true, new string[] {popupbalken}))
		);
		
		string goldsucherPiece = "/_UI/PrefPhaseTable/Goldsucher";
		string baumeisterPiece = "/_UI/PrefPhaseTable/Baumeister";
		string aufseherPiece = "/_UI/PrefPhaseTable/Aufseher";
		string haendlerPiece = "/_UI/PrefPhaseTable/Haendler";
		string ratsherrPiece = "/_UI/PrefPhaseTable/Ratsherr";
		// Marks all five table pieces.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(true, new string[] {goldsucherPiece}))
			.Add(() => setMarked(true, new string[] {baumeisterPiece}))
			.Add(() => setMarked(true, new string[] {aufseherPiece}))
			.Add(() => setMarked(true, new string[] {haendlerPiece}))
			.Add(() => setMarked(true, new string[] {ratsherrPiece}))
		);

		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailPhaseCard())
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_roles_detail")))
		);
		
		// Unlike the other script, this one re-activates the buttons before removing the marks.
		// Both actions run in consecutive one-off steps.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => disableElements(false, new string[] {baumeisterbutton, aufseherbutton, haendlerbutton, ratsherrbutton, goldsucherbutton}))
			.Add(() => hideElementsDeep(false, new string[] {popupbalken}))
		);
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setMarked(false, new string[] {goldsucherPiece}))
			.Add(() => setMarked(false, new string[] {baumeisterPiece}))
			.Add(() => setMarked(false, new string[] {aufseherPiece}))
			.Add(() => setMarked(false, new string[] {haendlerPiece}))
			.Add(() => setMarked(false, new string[] {ratsherrPiece}))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnDetailsClosed())
			.Add((new TutorialStepDrawableTextWithBackground(position("bottom"), "tutorial_card_detail_close")))
		);
		
		steps.Add(TutorialStep.create(new TutorialStepContinueOnWait(1.0f)));
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("arrow"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_popup")))
		);
		// Last explanation before the back button is enabled again.
		steps.Add(TutorialStep.create(new TutorialStepContinueOnTouch())
			.Add((new TutorialStepDrawableArrow(position("center"), position("menu"))))
			.Add((new TutorialStepDrawableTextWithBackground(position("center"), "tutorial_end")))
		);
		// Final step; after it the coroutine switches the AI and allows resume data to be stored.
		steps.Add(TutorialStep.create(new TutorialStepContinueConditionOnNothing())
			.Add(() => setTrigger(true, backButton))
		);
	}

	/// <summary>
	/// True only after the coroutine has left its final step. It is false from startTutorial until
	/// then, and also before any start.
	/// </summary>
	public bool isAllowedToStoreResumeInfos()
	{
		return resumeAllowed;
	}
	
	/// <summary>
	/// Switches seats 1 and 2 to the easy AI strength. It expects the game to have at least three
	/// players. The last arguments, 0 and 1, equal the aiImages values that setupStartupConfig
	/// gives those seats.
	/// </summary>
	void replaceAiWithEasy()
	{
		GameLoop.instance.setupPlayerTypeAi(GameLoop.instance.getGame().players[1], AIPlayerFactory.Strength.EASY, 0);
		GameLoop.instance.setupPlayerTypeAi(GameLoop.instance.getGame().players[2], AIPlayerFactory.Strength.EASY, 1);
	}
	
	/// <summary>
	/// Static, so it can fill the startup config before any instance exists. Seat 0 is the local
	/// human and starts the game; seats 1 and 2 are local computer players with the TUTORIAL
	/// strength. The arrays in config must hold at least three entries.
	/// </summary>
	public static void setupStartupConfig(GameStartupConfig config)
	{
		// The human seat always moves first.
		config.startingPlayer = 0;
		
		config.playerNames[0] = Tr._("tutorial_player");
		config.playerTypes[0] = ApplicationDefines.PlayerType.HUMAN_LOCAL;

		config.playerNames[1] = Tr._("tutorial_bot_1");
		config.playerTypes[1] = ApplicationDefines.PlayerType.CPU_LOCAL;
		// TUTORIAL strength stays in effect until replaceAiWithEasy runs at the end of the step
		// list.
		config.aiStrengths[1] = AIPlayerFactory.Strength.TUTORIAL;
		config.aiImages[1] = 0;
		
		config.playerNames[2] = Tr._("tutorial_bot_2");
		config.playerTypes[2] = ApplicationDefines.PlayerType.CPU_LOCAL;
		config.aiStrengths[2] = AIPlayerFactory.Strength.TUTORIAL;	
		// Seat 2 gets image 1 and seat 1 gets image 0, the same values replaceAiWithEasy passes
		// for these seats.
		config.aiImages[2] = 1;
	}
}
