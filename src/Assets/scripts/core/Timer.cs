/*
 * Shows a whole-second countdown next to a sprite that is green or red.
 * setTimeoutAndStartAnimation stops any running coroutine, sets the start state and starts a
 * coroutine. That coroutine waits out the timeout, rotates the sprite with iTween, then switches
 * to the end state. Update redraws the sprite and the text every frame.
 */
using UnityEngine;
using System.Collections;

public class Timer : MonoBehaviour
{
	public enum State { GREEN, RED }
	
	public State state = State.GREEN;
	
	public string spriteNameGreen;
	public string spriteNameRed;
	
	public TextMesh textMesh;
	public BatchedSprite sprite;
	public float rotateTime = 0.5f;
	
	private float endTime = 0;
	
	
	/// <summary>
	/// This is clamped at zero, so the display stays at 0 once endTime has passed.
	/// </summary>
	public float timeLeft { get { return Mathf.Max(0, endTime - Time.time); } }
	
	// Use this for initialization
	void Start () {
	}
	
	public void setTimeoutAndStartAnimation(State startState, float timeout, State endState)
	{
		StopAllCoroutines();
		
		state = startState;
		StartCoroutine(coTimeoutAndAnimation(timeout, endState));
	}
	
	public void refresh()
	{
		sprite.setSpriteAndKeepScaling((state == State.GREEN) ? spriteNameGreen : spriteNameRed);
		
		// Ceil rounds up, so 2.3 seconds left shows 3, and 0 appears only when the time is up.
		textMesh.text = Mathf.Ceil(timeLeft).ToString();
	}
	
	public void setTimeout(float timeout)
	{
		endTime = Time.time + timeout;
		refresh();
	}
	
	IEnumerator coTimeoutAndAnimation(float timeout, State endState)
    {
		setTimeout(timeout);
        yield return new WaitForSeconds(timeout);
		
        iTween.RotateBy(sprite.gameObject, iTween.Hash(
		            "x", 0f,
		            "y", 0f,
		            "z", 0.5f,
		            "time", rotateTime, 
					"easetype", iTween.EaseType.easeInCubic));
        yield return new WaitForSeconds(rotateTime);
		state = endState;
    }
	
	void Update()
	{
		refresh();
	}
}
