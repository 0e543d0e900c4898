/*
 * Shows a price table as a sprite that slides down and tilts into view, and hides it by reversing
 * that motion. Start fills a lookup from five PriceTable values to entries of spriteNames, so it
 * must run before showPrices. showPrices and hidePrices each start a coroutine that checks and
 * flips isOpen, so a repeated show or hide only calls its callback. The lookup builds new
 * PriceTable instances, so it depends on PriceTable's equality and hash code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using sanjuan;
using System.Linq;
using System;

[AddComponentMenu("iPad/IPadPriceDisplay")]
public class IPadPriceDisplay : MonoBehaviour {
	
	public BatchedSprite background;
	public BatchedSprite forground;
	
	private bool isOpen;
	
	public List<string> spriteNames;
	private Dictionary <PriceTable, string> priceTableSpriteNames;
	
	// Use this for initialization
	void Start () {
		priceTableSpriteNames = new Dictionary<PriceTable, string>();
		// spriteNames needs at least five entries, or indexing here throws.
		priceTableSpriteNames[new PriceTable(1,1,1,2,2)] = spriteNames[0];
		priceTableSpriteNames[new PriceTable(1,1,2,2,2)] = spriteNames[1];
		priceTableSpriteNames[new PriceTable(1,1,2,2,3)] = spriteNames[2];
		priceTableSpriteNames[new PriceTable(1,2,2,2,3)] = spriteNames[3];
		priceTableSpriteNames[new PriceTable(1,2,2,3,3)] = spriteNames[4];
	}
	
	public void setTradeTableVisbility(bool visible)
	{
		forground.setVisible(visible);
	}
	
	IEnumerator coShowPrice(PriceTable prices, System.Action finished, float time)
	{
		// If the display is already open, the coroutine calls finished at once and runs no
		// animation.
		if (isOpen == false)
		{
			isOpen = true;
			// On a miss the foreground keeps its current sprite but still animates in, and the log
			// lists the requested hash and all known hashes.
			if(priceTableSpriteNames.ContainsKey(prices))
			{
				this.forground.setSpriteAndKeepScaling(priceTableSpriteNames[prices]);
			}
			else
			{
				Log.instance().writeError("IPADPRICED", "no sprite for price hash: "+ prices.GetHashCode());
				Log.instance().writeError("IPADPRICED", "available sprite hashes: "+priceTableSpriteNames.Keys.Select(x=>x.GetHashCode()).ToList().contentToString());
			}
			forground.setVisible(true);
			
			iTween.MoveTo(forground.gameObject,iTween.Hash("y",0f,"islocal",true,"time",time));
			// The -0.5 tilt here is undone by the +0.5 tilt in coHidePrices.
			iTween.RotateBy(forground.gameObject,iTween.Hash("x",-0.5f,"islocal",true,"time",time));
			yield return new WaitForSeconds(time);
			finished();
		}
		else
		{
			finished();
		}
	}
	
	IEnumerator coHidePrices(System.Action finished, float time)
	{
		if (isOpen == true)
		{
			isOpen = false;
			// Hiding spends half the time rotating back and half moving up to local y 59, so 1
			// second gives two 0.5-second steps.
			iTween.RotateBy(forground.gameObject,iTween.Hash("x",0.5f,"islocal",true,"time",time/2f));
			yield return new WaitForSeconds(time/2f);
			var pos = forground.transform.position;
			pos.z = -1;
			forground.transform.position = pos;
			iTween.MoveTo(forground.gameObject,iTween.Hash("y",59f,"islocal",true,"time",time/2f));
			// The extra 0.5 seconds lets the move tween finish before the position is set
			// directly.
			yield return new WaitForSeconds(time/2f+.5f);
			forground.gameObject.transform.localPosition = new Vector3(0,59,-10);
			
			finished();
		}
		else
		{
			finished();
		}
	}
	
	public void showPrices(PriceTable prices, System.Action finished)
	{
		StartCoroutine(coShowPrice(prices, finished, 1f));
	}
	
	public void hidePrices(System.Action finished)
	{
		StartCoroutine(coHidePrices(finished, 1f));
	}
}
