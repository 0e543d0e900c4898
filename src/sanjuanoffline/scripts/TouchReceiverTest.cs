/*
 * Logs each touch callback it receives, one console line per event kind, passing its own game
 * object as the log context so the entry points to it in the editor.
 */
using UnityEngine;

[AddComponentMenu("Test/TouchReceiverTest")]
public class TouchReceiverTest : MonoBehaviour 
{
	/// <summary>
	/// Unlike the other handlers, this one takes no hit argument.
	/// </summary>
	private void OnTouchLeft()
	{
		Debug.Log("TOUCH LEFT", this.gameObject);
	}
	
	private void OnTouchBegin(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH BEGIN " + hit, this.gameObject);
	}
	
	private void OnTouchEnd(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH END " + hit, this.gameObject);
	}
	
	private void OnTouchLongPress(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH LONG " + hit, this.gameObject);
	}
	
	private void OnTouchClick(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH CLICK " + hit, this.gameObject);
	}
	
	private void OnTouchDoubleClick(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH DOUBLE CLICK " + hit, this.gameObject);
	}
	
	private void OnTouchSingleClick(InputLayer.Hit hit)
	{
		Debug.Log("TOUCH SINLE CLICK " + hit, this.gameObject);
	}
}
