/*
 * Defines tutorial step gates, each answering two polled questions: whether the tutorial may
 * advance (proceedInTutorial) and whether the game may proceed meanwhile (proceedInGame). Stateful
 * gates use init to start and Dispose to undo that start. Touch gates disable input in init and
 * re-enable it in Dispose. Message gates subscribe a stored callback to a Messenger name in init
 * and set done when it fires, then unsubscribe the same callback in Dispose.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class TutorialStepContinueCondition : IDisposable
{

	public TutorialStepContinueCondition ()
	{
		
	}

	/// <summary>
	/// The base default lets both the tutorial and the game proceed at once.
	/// </summary>
	public virtual bool proceedInTutorial ()
	{
		return true;
	}

	public virtual bool proceedInGame ()
	{
		return true;
	}

	public virtual void init ()
	{
		//do nothing.
	}

	public virtual void Dispose ()
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnTouch : TutorialStepContinueCondition
{
	public TutorialStepContinueOnTouch () : base()
	{

	}

	public override bool proceedInTutorial ()
	{
		// True only while the first touch is in its Ended phase, so a held finger does not
		// advance; false when there are no touches.
		return UnityEngine.Input.touchCount > 0 && UnityEngine.Input.GetTouch(0).phase == UnityEngine.TouchPhase.Ended;
	}

	public override bool proceedInGame ()
	{
		return false;
	}

	public override void init ()
	{
		// Input stays disabled until Dispose runs, so init must be paired with Dispose.
		InputLayer.instance.disableInput();
	}

	public override void Dispose ()
	{
		InputLayer.instance.enableInput();
	}
}

public class TutorialStepContinueOnHumanActive : TutorialStepContinueConditionOnMessage<sanjuan.Player>
{
	public TutorialStepContinueOnHumanActive () : base("activePlayer", true)
	{
		// Replaces the base callback, so done is set only when the announced active player is
		// human; AI turns are ignored.
		call = (player) =>
		{
			if (player.isHuman())
			{
				done = true;
			}
		};
	}
}

public class TutorialStepContinueOnStep : TutorialStepContinueCondition
{
	public int step;

	public TutorialStepContinueOnStep (int step)
	{
		this.step = step;
	}

	public override bool proceedInTutorial ()
	{
		// Complements proceedInGame: with step 3, a manager step of 2 blocks the tutorial and lets
		// the game run, while a step of 3 or more does the reverse.
		return TutorialMananger.instance.step >= step;
	}

	public override bool proceedInGame ()
	{
		return TutorialMananger.instance.step < step;
	}
}

public class TutorialStepContinueOnWait : TutorialStepContinueCondition
{
	public float endTime;

	public float timeout;

	public TutorialStepContinueOnWait (float timeout) : base()
	{
		this.timeout = timeout;
	}

	public override bool proceedInTutorial ()
	{
		// endTime is zero until init runs, so before init this is true as soon as game time passes
		// zero.
		return UnityEngine.Time.time > endTime;
	}

	public override void init ()
	{
		// Example: timeout 2 and init at time 10 gives endTime 12, so the tutorial advances only
		// once Time.time exceeds 12.
		endTime = UnityEngine.Time.time + timeout;
	}

	public override bool proceedInGame ()
	{
		return false;
	}
}

public class TutorialStepContinueConditionOnNothing : TutorialStepContinueCondition
{
	//always true
	public TutorialStepContinueConditionOnNothing () : base()
	{

	}

	public override bool proceedInTutorial ()
	{
		return true;
	}

	public override bool proceedInGame ()
	{
		return false;
	}
}

public class TutorialStepContinueConditionOnMessageBase : TutorialStepContinueCondition
{
	/// <summary>
	/// Set by the message callback and never cleared here, so a reused instance stays satisfied.
	/// </summary>
	public bool done;
	public string message;
	public bool doProceedInGame;

	public TutorialStepContinueConditionOnMessageBase (string name, bool doProceedInGame)
	{
		message = name;
		this.doProceedInGame = doProceedInGame;
	}

	public override bool proceedInTutorial ()
	{
		return done;
	}

	public override bool proceedInGame ()
	{
		// Independent of done, so the game either runs while waiting or stays blocked for the
		// whole step.
		return this.doProceedInGame;
	}
}

public class TutorialStepContinueConditionOnMessage : TutorialStepContinueConditionOnMessageBase
{
	public Callback call;

	public TutorialStepContinueConditionOnMessage (string name, bool doProceedInGame) : base(name, doProceedInGame)
	{
		// Kept in a field so that Dispose removes the same delegate init added; replacing call
		// after init would leave the old one subscribed.
		call = () => {
			done = true;
		};
	}

	public override void init ()
	{
		Messenger.AddListener(this.message, this.call);
	}

	public override void Dispose ()
	{
		Messenger.RemoveListener(this.message, this.call);
	}
}

public class TutorialStepContinueConditionOnMessage<A> : TutorialStepContinueConditionOnMessageBase
{
	public Callback<A> call;

	public TutorialStepContinueConditionOnMessage (string name, bool doProceedInGame) : base(name, doProceedInGame)
	{
		// The payload is ignored, and only receipt of the message counts; the type arguments must
		// still match the sender's for the listener to be found.
		call = (a) => {
			done = true;
		};
	}

	public override void init ()
	{
		Messenger.AddListener<A>(this.message, this.call);
	}

	public override void Dispose ()
	{
		Messenger.RemoveListener<A>(this.message, this.call);
	}
}

public class TutorialStepContinueConditionOnMessage<A, B> : TutorialStepContinueConditionOnMessageBase
{
	public Callback<A, B> call;

	public TutorialStepContinueConditionOnMessage (string name, bool doProceedInGame) : base(name, doProceedInGame)
	{
		call = (a, b) => {
			done = true;
		};
	}

	public override void init ()
	{
		Messenger.AddListener<A, B>(this.message, this.call);
	}

	public override void Dispose ()
	{
		Messenger.RemoveListener<A, B>(this.message, this.call);
	}
}

public class TutorialStepContinueConditionOnMessage<A, B, C> : TutorialStepContinueConditionOnMessageBase
{
	public Callback<A, B, C> call;

	public TutorialStepContinueConditionOnMessage (string name, bool doProceedInGame) : base(name, doProceedInGame)
	{
		call = (a, b, c) => {
			done = true;
		};
	}

	public override void init ()
	{
		Messenger.AddListener<A, B, C>(this.message, this.call);
	}

	public override void Dispose ()
	{
		Messenger.RemoveListener<A, B, C>(this.message, this.call);
	}
}

//magic strings below

public class TutorialStepContinueOnEnemyOpen : TutorialStepContinueConditionOnMessage
{
	/// <summary>
	/// The message name must match the one the sender broadcasts exactly, or done never becomes
	/// true.
	/// </summary>
	public TutorialStepContinueOnEnemyOpen () : base("uiOpponentPlayAreaOpens", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnEnemyClose : TutorialStepContinueConditionOnMessage
{
	public TutorialStepContinueOnEnemyClose () : base("uiOpponentPlayAreaCloses", false)
	{
		//do nothing.
	}
}

/// <summary>
/// Listens with a card and its PrefCard payload, so the broadcaster must send those two types.
/// </summary>
public class TutorialStepContinueOnDetailCard : TutorialStepContinueConditionOnMessage<sanjuan.Card, PrefCard>
{
	public TutorialStepContinueOnDetailCard () : base("uiShowCardDetails", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnDetailPhaseCard : TutorialStepContinueConditionOnMessage<sanjuan.Effect.Phase>
{
	public TutorialStepContinueOnDetailPhaseCard () : base("uiShowRoleDetails", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnDetailsClosed : TutorialStepContinueConditionOnMessage
{
	public TutorialStepContinueOnDetailsClosed () : base("uiNotifyCloseCardDetail", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnCloseHand : TutorialStepContinueConditionOnMessage<sanjuan.Player>
{
	public TutorialStepContinueOnCloseHand () : base("uiHidePlayersHand", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnOpenHand : TutorialStepContinueConditionOnMessage<sanjuan.Player>
{
	public TutorialStepContinueOnOpenHand () : base("uiShowPlayersHand", false)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnChoseCards : TutorialStepContinueConditionOnMessage<sanjuan.Player, IList<sanjuan.Card>, sanjuan.SpecialAction>
{
	/// <summary>
	/// Unlike the UI gates, this lets the game keep running, so the human's card choice can happen
	/// while the step waits.
	/// </summary>
	public TutorialStepContinueOnChoseCards () : base("chooseCards", true)
	{
		//do nothing.
	}
}

public class TutorialStepContinueOnChosePhase : TutorialStepContinueConditionOnMessage<sanjuan.Player, sanjuan.Effect.Phase>
{
	/// <summary>
	/// Also lets the game proceed, so the phase choice itself is what completes the step.
	/// </summary>
	public TutorialStepContinueOnChosePhase () : base("choosePhase", true)
	{
		//do nothing.
	}
}
