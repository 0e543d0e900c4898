/*
 * Flips in a card that shows one of five price tables and flips it back out. Start maps each table
 * to a sprite name by list position, so spriteNames needs at least five entries. showPrices and
 * hidePrices use isOpen so each animation runs only on a real state change. Both coroutines split
 * their time into halves: showing moves the card and then rotates it, while hiding rotates first
 * and then moves it back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using sanjuan;

/**
 * <summary>
 * User Interface element of the IPhone version of the card game.
 * Displays the prices of the cards.
 * </summary>
 */
[AddComponentMenu("iPhone/IPhonePriceDisplay")]
public class IPhonePriceDisplay : MonoBehaviour 
{
	public BatchedSprite background;
	public BatchedSprite forground;
	public List<string> spriteNames;
	
	private bool isOpen;
	
	// mapping of required price to lookup sprite index for resetSprite
	Dictionary<PriceTable,string> priceTableSpriteNames; 
		
	private void Start()
	{
		priceTableSpriteNames = new Dictionary<PriceTable, string>();
		priceTableSpriteNames[new PriceTable(1,1,1,2,2)] = spriteNames[0];
		priceTableSpriteNames[new PriceTable(1,1,2,2,2)] = spriteNames[1];
		priceTableSpriteNames[new PriceTable(1,1,2,2,3)] = spriteNames[2];
		priceTableSpriteNames[new PriceTable(1,2,2,2,3)] = spriteNames[3];
		priceTableSpriteNames[new PriceTable(1,2,2,3,3)] = spriteNames[4];
	}
	
	private IEnumerator coShowPrice(PriceTable prices, Action finished, float time) 
	{
		// The lookup needs a key equal, under PriceTable's equality, to one of the five tables
		// added in Start; any other table throws from the dictionary.
		forground.resetSprite(priceTableSpriteNames[prices]);
		forground.setVisible(true);
		// On iPhone 5 the slide is skipped, so with time 1.0 only the 0.5 s rotation runs.
		if(!PlatformHelper.isIPhone5()) {
			iTween.MoveTo(forground.gameObject, iTween.Hash("x",100f,"islocal",true,"time", time/2.0f));
			yield return new WaitForSeconds(time/2.0f);
		}
		// iTween RotateBy takes fractions of a full turn, so -0.5 is a half turn about local y
		// over time/2.
		iTween.RotateBy(forground.gameObject, iTween.Hash("y",-0.5f,"islocal",true,"time",time/2.0f));
		yield return new WaitForSeconds(time/2.0f);
		finished();
	}
	
	private IEnumerator coHidePrices(Action finished, float time) 
	{ 
		iTween.RotateBy(forground.gameObject, iTween.Hash("y",0.5f,"islocal",true,"time", time/2.0f));
		yield return new WaitForSeconds(time/2.0f);
		if(!PlatformHelper.isIPhone5()) {
			iTween.MoveTo(forground.gameObject, iTween.Hash("x",0f,"islocal",true,"time", time/2.0f));
			yield return new WaitForSeconds(time/2.0f);
		}
		
		finished();
	}
	
	public void showPrices(PriceTable prices, Action finished)
	{
		// isOpen is set before the coroutine starts, so a second call during the animation calls
		// finished at once.
		if(! isOpen) {
			isOpen = true;
			StartCoroutine(coShowPrice(prices, finished, 1.0f));
		}
		else {
			finished();
		}
	}
	
	public void hidePrices(Action finished)
	{
		if(isOpen) {
			isOpen = false;
			StartCoroutine(coHidePrices(finished, 1.0f));
		}
		else {
			finished();
		}
	}
}
