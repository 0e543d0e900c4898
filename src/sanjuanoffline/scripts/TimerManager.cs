/*
 * Runs a per-player turn timer for networked games from a lazily created singleton GameObject.
 * startTimer checks the registry flags and the connected-player count, then either starts a
 * two-stage countdown coroutine or shows remote activity. stopTimer cancels every countdown and
 * hides both displays. An expired countdown tells the router that the player's timer ran out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SJ = sanjuan;

public class TimerManager : MonoBehaviour {
	private static TimerManager _instance;
	
	public static TimerManager instanceWithoutInstantiate()
	{
		return _instance;
	}
	
	/// <summary>
	/// Creates the host GameObject on first use; instanceWithoutInstantiate returns null instead.
	/// </summary>
	public static TimerManager instance()
	{
		if( _instance == null )
		{
			var o = new GameObject();
			o.name = "TimerManager";
			
			_instance = o.AddComponent<TimerManager>();
		}
		return _instance;
	}
	
	public static void reset()
	{
		if( _instance != null )
		{
			Destroy( _instance.gameObject );
			_instance = null;
		}
	}
	
	
	private IEnumerator coRunTimer(PlayerDisplay playerDisplay, SJ.Player player)
	{
        Messenger.Broadcast("sfxTimerStart");
		playerDisplay.setTimerTimeout(Timer.State.GREEN, player.standartTimeout, Timer.State.RED);
		yield return new WaitForSeconds(player.standartTimeout);


        Messenger.Broadcast("sfxTimerTurnRed");
        playerDisplay.setTimerTimeout(Timer.State.RED, player.extendedTimeout, Timer.State.RED);
		// Spends the player's extended time one second at a time and writes it back. With
		// extendedTimeout 3 the loop waits three seconds and leaves 0, so a later turn goes
		// straight to expiry.
		while( player.extendedTimeout > 0 )
		{
			yield return new WaitForSeconds(1);
			player.extendedTimeout -= 1;
		}

        Messenger.Broadcast("sfxTimerExpired");
        MultiplayerGameRouter.instance().playerTimerExpired(player);
	}
	
	public void startTimer(PlayerDisplay playerDisplay, SJ.Player player )
	{
		bool useTimer = Registry.getInstance().getValueWithDefault<bool>("useTimer", false);
		bool isNetwork = Registry.getInstance().getValueWithDefault<bool>("isNetwork", false);

        //Disables the timer if only one player connected.
		if( isNetwork && NetworkManager.instance().numberOfAllConnectedPlayers() > 1) {
		    if ( useTimer) {
                StartCoroutine(coRunTimer(playerDisplay, player));
            }
            else
            {
                playerDisplay.friendlyGameRemoteActivityStart();
            }
        
		}
	}
	
	public void stopTimer(PlayerDisplay playerDisplay, SJ.Player player )
	{
		// Stops every coroutine on this component, not only this player's countdown.
		StopAllCoroutines();
		playerDisplay.hideTimer();
        playerDisplay.friendlyGameRemoteActivityStop();
	}
}
