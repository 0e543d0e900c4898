using System;
using System.Collections.Generic;

namespace sanjuan
{
	/**
	 * @brief a finite state machine over the enums S (states) and T (triggers)
	 *
	 * A trigger takes the first transition from the current state whose guard holds; a trigger that
	 * matches none is ignored. The transition's action runs first, then (unless the target is the same
	 * state) the leave actions of the old and the enter actions of the new state. A trigger notified
	 * while the machine is busy waits until the running change is done, so actions may notify freely.
	 * An action may hold the change with interruptStateChange() until continueStateChange().
	 */
	public class FiniteStateMachine<S, T> where S : struct where T : struct
	{
		/// <summary>
		/// These converters must be set before a Memento is serialized or read back. They are
		/// static, so every machine with the same S and T shares them.
		/// </summary>
		public static Func<S, int> castStateEnum2Int;
		public static Func<int, S> castStateInt2Enum;
		public static Func<T, int> castTriggerEnum2Int;
		public static Func<int, T> castTriggerInt2Enum;

		public static readonly Func<bool> ALWAYS = () => true;

		private class Transition
		{
			public S from;
			public T trigger;
			public Func<bool> guard;
			public Action action;
			public S to;
		}

		/** @brief the saved state of a machine */
		public class Memento
		{
			public S state;
			public bool initialised;

			public string serializeToString()
			{
				// -1 marks an uninitialised machine, so states must convert to non-negative ints
				// to survive the round trip. A state converting to 3 gives "3".
				return (initialised ? castStateEnum2Int(state) : -1).ToString();
			}

			public static Memento unserializeFromString(string text)
			{
				var memento = new Memento();
				int value = int.Parse(text);
				// Any negative number reads as uninitialised, and state keeps default(S).
				memento.initialised = value >= 0;
				if (memento.initialised)
				{
					memento.state = castStateInt2Enum(value);
				}
				return memento;
			}
		}

		private readonly List<Transition> transitions = new List<Transition>();
		private readonly Dictionary<S, List<Action>> enterActions = new Dictionary<S, List<Action>>();
		private readonly Dictionary<S, List<Action>> leaveActions = new Dictionary<S, List<Action>>();
		private readonly Queue<T> pendingTriggers = new Queue<T>();
		/// <summary>
		/// Set while a trigger or the start actions run, so nested notifications only queue.
		/// </summary>
		private bool busy;
		private bool inAction;
		private bool interrupted;
		private Transition heldTransition;

		public S state { get; private set; }
		public bool initialised { get; private set; }

		public void addTransition(S from, T trigger, Func<bool> guard, Action action, S to)
		{
			transitions.Add(new Transition { from = from, trigger = trigger, guard = guard, action = action, to = to });
		}

		public void addStateEnterAction(S state, Action action)
		{
			actionsOf(enterActions, state).Add(action);
		}

		public void addStateLeaveAction(S state, Action action)
		{
			actionsOf(leaveActions, state).Add(action);
		}

		private static List<Action> actionsOf(Dictionary<S, List<Action>> map, S state)
		{
			List<Action> list;
			if (!map.TryGetValue(state, out list))
			{
				list = new List<Action>();
				map[state] = list;
			}
			return list;
		}

		/** @brief sets the initial state and runs its enter actions */
		public void start(S initial)
		{
			pendingTriggers.Clear();
			interrupted = false;
			heldTransition = null;
			state = initial;
			initialised = true;
			// Enter actions may notify triggers; busy makes those wait and run after start
			// finishes.
			busy = true;
			try
			{
				runActions(enterActions, initial);
			}
			finally
			{
				busy = false;
			}
			processPendingTriggers();
		}

		public void notifyTrigger(T trigger)
		{
			pendingTriggers.Enqueue(trigger);
			processPendingTriggers();
		}

		/** @brief with repeatWhileChanging the trigger is given again as long as it changes the state */
		public void notifyTrigger(T trigger, bool repeatWhileChanging)
		{
			// When busy or held, notifyTrigger only queues, so the state could not change inside
			// this call and repeating would be pointless.
			if (!repeatWhileChanging || busy || interrupted)
			{
				notifyTrigger(trigger);
				return;
			}
			S before;
			// Ends only when a pass leaves the state unchanged or an action holds the change.
			do
			{
				before = state;
				notifyTrigger(trigger);
			}
			while (!interrupted && !EqualityComparer<S>.Default.Equals(before, state));
		}

		public void interruptStateChange()
		{
			interrupted = true;
		}

		public void continueStateChange()
		{
			if (!interrupted)
			{
				return;
			}
			interrupted = false;
			// Called from inside the transition's action: fire sees interrupted cleared and
			// completes the change itself.
			if (inAction)
			{
				// the action is still running: the change completes when it returns
				return;
			}
			// Null when an enter or leave action held the change.
			var transition = heldTransition;
			heldTransition = null;
			busy = true;
			try
			{
				// held by an enter or leave action, the change is already done: only the waiting triggers go on
				if (transition != null)
				{
					completeTransition(transition);
				}
			}
			finally
			{
				busy = false;
			}
			processPendingTriggers();
		}

		public Memento saveState()
		{
			return new Memento { state = state, initialised = initialised };
		}

		public void loadState(Memento memento)
		{
			// Restores state without running enter actions, and drops queued triggers and any held
			// change.
			pendingTriggers.Clear();
			interrupted = false;
			heldTransition = null;
			state = memento.state;
			initialised = memento.initialised;
		}

		private void processPendingTriggers()
		{
			if (busy)
			{
				return;
			}
			busy = true;
			try
			{
				// A hold stops the loop; the remaining triggers stay queued until
				// continueStateChange.
				while (!interrupted && pendingTriggers.Count > 0)
				{
					fire(pendingTriggers.Dequeue());
				}
			}
			finally
			{
				busy = false;
			}
		}

		private void fire(T trigger)
		{
			var comparerS = EqualityComparer<S>.Default;
			var comparerT = EqualityComparer<T>.Default;
			// The order of addTransition decides which transition wins when several match.
			foreach (var transition in transitions)
			{
				if (comparerS.Equals(transition.from, state) && comparerT.Equals(transition.trigger, trigger) && transition.guard())
				{
					inAction = true;
					try
					{
						transition.action();
					}
					finally
					{
						inAction = false;
					}
					// The state stays at from until continueStateChange completes the stored
					// transition.
					if (interrupted)
					{
						heldTransition = transition;
					}
					else
					{
						completeTransition(transition);
					}
					return;
				}
			}
		}

		private void completeTransition(Transition transition)
		{
			// A self-transition runs only its action, with no leave or enter actions.
			if (EqualityComparer<S>.Default.Equals(transition.from, transition.to))
			{
				return;
			}
			// Leave actions still see the old state. The state is set before enter actions, so
			// they see the new one.
			runActions(leaveActions, transition.from);
			state = transition.to;
			runActions(enterActions, transition.to);
		}

		private static void runActions(Dictionary<S, List<Action>> map, S state)
		{
			List<Action> list;
			if (map.TryGetValue(state, out list))
			{
				foreach (var action in list)
				{
					action();
				}
			}
		}
	}
}
