/*
 * Implements CommonGameOutput for the iPhone layout by giving the base class its play area, main
 * player and scale factors. Price display calls go to IPhonePriceDisplay, and Start launches
 * coUpdatePlayerDisplays. animateCardMovement flies a temporary card sprite from one point to
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

[AddComponentMenu("iPhone/IPhoneGameOutput")]
public class IPhoneGameOutput : CommonGameOutput
{
	public IPhonePlayArea playArea;
	public IPhonePriceDisplay priceDisplay;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(coUpdatePlayerDisplays());
	}
	
	protected override GraphicalPlayArea getPlayArea()
	{
		return playArea;
	}
	
	private IEnumerator animateCardMovement(Vector3 src, Vector3 dst, string spriteName, float initialDelay, float flyingTime)
	{
		float depth = -200f;
		// Random.value in 0..1 gives a rotation from 1/6 down to -1/6, with 0.5 giving 0. iTween's
		// RotateBy counts in full turns, so this is about ±60 degrees.
		float rotation = 1f/6f - Random.value * 120f / 360.0f;
		
		// Both ends get the same z of -200, so the card moves in x and y only.
		src.z = depth;
		dst.z = depth;
		
		if (initialDelay > 0)
		{
			yield return new WaitForSeconds(initialDelay);
		}
		
		// The temporary object is destroyed once flyingTime has passed.
		GameObject gameObject = new GameObject();
		gameObject.transform.position = src;
		var sprite = gameObject.AddComponent<BatchedSprite>();
		sprite.resetSprite(spriteName);
		
		iTween.MoveTo(gameObject, iTween.Hash("x", dst.x, "y", dst.y, "z", dst.z, "time", flyingTime, "easetype", iTween.EaseType.easeInCubic));
		iTween.RotateBy(gameObject, iTween.Hash("x", 0f, "y", 0f, "z", rotation, "time", flyingTime, "easetype", iTween.EaseType.easeInCubic));
		
		yield return new WaitForSeconds(flyingTime);
		
		Destroy(gameObject);
		
		yield return null;
	}
	
	protected override Player getMainPlayer()
	{
		return playArea.mainPlayerHand.player;
	}
	
	/// <summary>
	/// The really flag is ignored here and in _hidePrices.
	/// </summary>
	protected override void _showPrices(PriceTable prices, System.Action finished, bool really)
	{
		priceDisplay.showPrices(prices, finished);
	}
	
	protected override void _hidePrices(System.Action finished, bool really)
	{
		priceDisplay.hidePrices(()=>{
			finished();
		});
	}
	
	/// <summary>
	/// All four scale overrides return 1.
	/// </summary>
	protected override float getStandartAnimationNonCardSpriteScale()
	{
		return 1f;
	}
	
	protected override float getStandartAnimationCardSpriteScale()
	{
		return 1f;
	}
	
	// Returns the scale of Roletokens for normal Position
	protected override float getRoleTokenNormalScale()
	{
		return 1f;
	}
	
	//  Returns the scale of Roletokens for Position at Player
	protected override float getRoleTokenAtPlayerScale()
	{
		return 1f;
	}
}
