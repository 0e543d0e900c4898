/*
 * Shows queued achievement messages one at a time. Start launches a looping coroutine and
 * subscribes to the "uiShowAchievement" message, and both feed the same list. The coroutine takes
 * the oldest entry and toggles the PositionPingPong in. It holds the popup for the animation time
 * plus timeToDisplayAchievements, then toggles it out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(PositionPingPong))]
public class AchievementPopup : MonoBehaviour
{
	public TextMesh text;
	public GameObject background;

	public float timeToDisplayAchievements = 3;

	public List<string> queuedAchievements = new List<string>();

	private IEnumerator displayAchievements ()
	{
		var pingPong = GetComponent<PositionPingPong>();
		while (true)
		{
			// Polls every 0.2 s, so a new message can wait up to that long before it shows.
			while (queuedAchievements == null || queuedAchievements.Count == 0)
			{
				yield return new WaitForSeconds(0.2f);
			}
			text.text = queuedAchievements[0];
			queuedAchievements.RemoveAt(0);
			pingPong.toggle();
			yield return new WaitForSeconds(pingPong.animationTime);

			yield return new WaitForSeconds(timeToDisplayAchievements);

			pingPong.toggle();
			yield return new WaitForSeconds(pingPong.animationTime);
		}
	}

	public void showAchievement (string text)
	{
		queuedAchievements.Add(text);
	}

	// Use this for initialization
	private void Start ()
	{
		StartCoroutine(displayAchievements());

		Messenger.AddListener<string>("uiShowAchievement", (text) => {
			showAchievement(text);
		});
	}
	
	// Update is called once per frame
	private void Update ()
	{
	}
}
