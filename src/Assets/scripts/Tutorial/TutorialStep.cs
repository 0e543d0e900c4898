/*
 * Groups what one tutorial step shows and does: a continue condition, drawables and enter actions,
 * built up through chained Add calls. enter initialises the condition, runs the actions, then
 * enters each drawable. leave removes the drawables and then disposes the condition. update
 * forwards each frame to the drawables.
 */
using System.Collections.Generic;
using System;

[System.Serializable]
internal class TutorialStep
{
	public TutorialStepContinueCondition continueCondition;
	public List<TutorialStepDrawable> drawables = new List<TutorialStepDrawable>();
	public List<Action> enterActions = new List<Action>();

	private float currentZDepthPointer;
	private float deltaZDepthPointer = -20;

	public TutorialStep (TutorialStepContinueCondition continueCondition)
	{
		this.continueCondition = continueCondition;
	}

	public static TutorialStep create (TutorialStepContinueCondition continueCondition)
	{
		return new TutorialStep(continueCondition);
	}

	public TutorialStep AddWithoutPositionChange (TutorialStepDrawable drawable)
	{
		drawables.Add(drawable);
		return this;
	}

	public TutorialStep Add (TutorialStepDrawable drawable)
	{
		// Each Add sets the drawable's z and moves the next depth by -20: the first gets 0, the
		// second -20, the third -40. Drawables added this way never share a depth, while
		// AddWithoutPositionChange keeps the caller's z.
		drawable.position.z = currentZDepthPointer;
		currentZDepthPointer += deltaZDepthPointer;
		return AddWithoutPositionChange(drawable);
	}

	public TutorialStep Add (Action enterAction)
	{
		enterActions.Add(enterAction);
		return this;
	}

	public void enter ()
	{
		continueCondition.init();

		foreach (var action in enterActions)
		{
			action();
		}

		foreach (var drawable in drawables)
		{
			drawable.enter();
		}
	}

	public void leave ()
	{
		foreach (var drawable in drawables)
		{
			drawable.leave();
		}

		continueCondition.Dispose();
	}

	public void update ()
	{
		foreach (var drawable in drawables)
		{
			drawable.update();
		}
	}

	public override string ToString ()
	{
		return string.Format("[TutorialStep condition={0}]", continueCondition);
	}
}
