/*
 * Repositions an object, and can rescale it, for screens whose aspect ratio differs from
 * OptimizedResolution. Start records the original position, local or world, and the scale. It
 * applies the layout, waits for the end of the frame and applies it again. Then it calls
 * InitTransforms on every ISpecialTransformation component of the object.
 */
using UnityEngine;
using System;
using System.Collections;

public class Positionator : MonoBehaviour
{    
    #region End screen fields

    /// <summary>
    /// Separate second anchorpoint
    /// </summary>
    public float RelativeAnchor = 0;

    public float ScalarAmount = 1;

    /// <summary>
    /// Allows positioning object on different heights (dependably on scale)
    /// Useful for animated main menu background
    /// </summary>
    public float VShift;

    public float MaxScale = 5f;

    public Vector2 OptimizedResolution = new Vector2(1024.0f, 768.0f);


    public bool MoveInLocalSpace;

    #endregion

    /// <summary>
    /// Initial position
    /// </summary>
    private Vector2 originalPosition;

    private Vector3 originalScale;
    private Vector2 lastScreenSize;

    // Use this for initialization
    IEnumerator Start()
    {
        originalPosition = MoveInLocalSpace
                               ? new Vector2(transform.localPosition.x, transform.localPosition.y)
                               : new Vector2(transform.position.x, transform.position.y);
        originalScale = transform.localScale;
        lastScreenSize = new Vector2(OptimizedResolution.x, OptimizedResolution.y);

        ChangePosition();
        yield return new WaitForEndOfFrame();
        ChangePosition();

        var transformations = gameObject.GetComponentsOfType<ISpecialTransformation>();
        foreach(var trans in transformations)
        {
            trans.InitTransforms();
        }
    }

    public bool UseScale;
    /// <summary>
    /// Fixes screen position
    /// </summary>
    private void ChangePosition()
    {
        float originalAspectRatio = OptimizedResolution.x/OptimizedResolution.y;
        var currentAspecRatio = (float) Screen.width/Screen.height;

        // This is the ratio of the current aspect to the design aspect: a 1136x640 screen against
        // 1024x768 gives 1.775/1.333, about 1.33.
        var aspectRatioDeltaX = currentAspecRatio/originalAspectRatio;

        float globalScale = MathHelper.Lerp(1, aspectRatioDeltaX, ScalarAmount);
		
        // Scaling starts from the scale saved at Start, not the current one, so repeated calls
        // don't compound, and it is capped at MaxScale.
        if (UseScale)
		    transform. localScale = originalScale*Math.Min(globalScale, MaxScale);

        // Together these lines give dx = x0 + (0.5 − RelativeAnchor)·W·(1 − k), with W the design
        // width and k the aspect ratio. With W 1024 and k 1.33, anchor 0 moves x by about −169,
        // anchor 0.5 leaves it unchanged and anchor 1 moves it by about +169.
        var shiftX = originalPosition.x + 0.5f*OptimizedResolution.x;
        shiftX -= OptimizedResolution.x*RelativeAnchor; // Anchor on different edge
        var scalar = aspectRatioDeltaX*OptimizedResolution.x;
        var relativeScallar = RelativeAnchor*scalar - 0.5f*scalar;
        var dx = relativeScallar + shiftX;

        // VShift is multiplied by globalScale and added to the original y, so the vertical offset
        // grows with the scale factor.
        var dy = originalPosition.y + globalScale*VShift;

        
        // z is kept from the current position in whichever space is being moved.
        var z = MoveInLocalSpace ? transform.localPosition.z : transform.position.z;
        var v = new Vector3(dx, dy, z);
        if (MoveInLocalSpace) transform.localPosition = v;
        else transform.position = v;

        lastScreenSize = new Vector2(Screen.width, Screen.height);
    }	
	/// <summary>
	/// Sets RelativeAnchor from the current x: x = 0 gives 0.5, and x = W/2 gives 1.
	/// </summary>
	public void AnchorFromPosition()
	{
		if(MoveInLocalSpace)
		{
			RelativeAnchor = 0.5f + transform.localPosition.x / OptimizedResolution.x;
		}
		else
		{
			RelativeAnchor = 0.5f + transform.position.x / OptimizedResolution.x;
		}
	}

}
