/*
 * Defines what a tutorial step can place on screen. The base class gives empty enter/leave/update
 * hooks and a position. Each subclass instantiates a prefab from TutorialMananger.instance on
 * enter and destroys it on leave. Hands turn off collider creation, images load a Resources
 * texture and apply a scale, and arrows span two points at the assigned depth. Wrapped text is
 * translated when built and wrapped to a width on enter, and the background variant sizes a
 * nine-slice mesh around the result.
 */
using UnityEngine;

[System.Serializable]
public class TutorialStepDrawable
{
	public virtual void enter ()
	{

	}

	public virtual void leave ()
	{

	}

	/// <summary>
	/// TutorialStep.Add overwrites z, so only the x and y passed to constructors survive when that
	/// method is used.
	/// </summary>
	public Vector3 position;

	public virtual void update ()
	{

	}
}

[System.Serializable]
public class TutorialStepDrawableHand : TutorialStepDrawable
{
	public GameObject obj;

	public TutorialStepDrawableHand (Vector3 position)
	{
		this.position = position;
	}

	public override void enter ()
	{
		obj = (GameObject)GameObject.Instantiate(TutorialMananger.instance.prefabHand, position, Quaternion.identity);
		// The hand only marks a spot, so its sprite is told not to create a collider.
		obj.GetComponent<BatchedSprite>().shouldCreateCollider = false;
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}
}

[System.Serializable]
public class TutorialStepDrawableHandDouble : TutorialStepDrawable
{
	public GameObject obj;

	public TutorialStepDrawableHandDouble (Vector3 position)
	{
		this.position = position;
	}

	public override void enter ()
	{
		obj = (GameObject)GameObject.Instantiate(TutorialMananger.instance.prefabHandDouble, position, Quaternion.identity);
		obj.GetComponent<BatchedSprite>().shouldCreateCollider = false;
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}
}

[System.Serializable]
public class TutorialStepDrawableHandStatic : TutorialStepDrawable
{
	public GameObject obj;

	public TutorialStepDrawableHandStatic (Vector3 position)
	{
		this.position = position;
	}

	public override void enter ()
	{
		obj = (GameObject)GameObject.Instantiate(TutorialMananger.instance.prefabHandStatic, position, Quaternion.identity);
		obj.GetComponent<BatchedSprite>().shouldCreateCollider = false;
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}
}

[System.Serializable]
public class TutorialStepDrawableImage : TutorialStepDrawable
{
	public GameObject obj;
	public Vector3 scale;
	public string resource;

	public TutorialStepDrawableImage (Vector3 position, Vector3 scale, string resource)
	{
		this.position = position;
		this.resource = resource;
		this.scale = scale;
	}

	public override void enter ()
	{
		// The resource is loaded on each enter rather than in the constructor, so a missing
		// resource only shows up when the step is entered.
		var tex = (Texture2D)Resources.Load(resource);
		obj = (GameObject)GameObject.Instantiate(TutorialMananger.instance.prefabImage);
		obj.transform.position = position;
		obj.renderer.material.mainTexture = tex;
		obj.transform.localScale = scale;
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}
}

[System.Serializable]
public class TutorialStepDrawableArrow : TutorialStepDrawable
{
	public GameObject obj;
	public Vector3 fromPos;
	public Vector3 toPos;

	public TutorialStepDrawableArrow (Vector3 fromPos, Vector3 toPos)
	{
		// The z of both points is ignored: enter replaces it with position.z, the depth assigned
		// by Add.
		this.fromPos = fromPos;
		this.toPos = toPos;
	}

	public override void enter ()
	{
		//use z depth of the other objects
		fromPos.z = position.z;
		toPos.z = position.z;

		obj = (GameObject)GameObject.Instantiate(TutorialMananger.instance.prefabArrow);
		// Relies on a layer named "Tutorial" existing in the project's layer settings.
		obj.layer = LayerMask.NameToLayer("Tutorial");
		obj.GetComponent<Arrow>().setFromTo(fromPos, toPos);
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}
}

[System.Serializable]
public class TutorialStepDrawableWrappedText : TutorialStepDrawable
{
	public GameObject obj;
	public string text;
	public float maxLenInWorldUnits;

	private GameObject prefab;

	public TutorialStepDrawableWrappedText (Vector3 position, string text, GameObject prefab)
		: this(position, text, getStandartMaxSize(), prefab)
	{

	}

	/// <summary>
	/// Takes the main camera's view width in world units, times 0.5 on iPad and 0.7 elsewhere. A
	/// view 10 units wide gives 5 or 7. It needs Camera.main to exist when the drawable is
	/// constructed.
	/// </summary>
	private static float getStandartMaxSize ()
	{
		var worldStart = Camera.main.ViewportToWorldPoint(Vector3.zero);
		var worldEnd = Camera.main.ViewportToWorldPoint(Vector3.one);

		float maxLenInWorldUnits = (worldEnd - worldStart).x;
		if (PlatformHelper.isIPad())
		{
			return maxLenInWorldUnits * 0.5f;
		}
		else
		{
			return maxLenInWorldUnits * 0.7f;
		}
	}

	/// <summary>
	/// Read only in enter, so setAlign and setAnchor must be called before the step is entered.
	/// </summary>
	public UnityEngine.TextAlignment align = TextAlignment.Center;
	public UnityEngine.TextAnchor anchor = TextAnchor.MiddleCenter;

	public TutorialStepDrawableWrappedText (Vector3 position, string text, float maxLenInWorldUnits, GameObject prefab)
	{
		this.position = position;
		// Translation happens once here, so the text uses the language in force when the step is
		// built.
		this.text = Tr._(text);
		this.maxLenInWorldUnits = maxLenInWorldUnits;
		this.prefab = prefab;
	}

	public override void enter ()
	{
		obj = (GameObject)GameObject.Instantiate(prefab);
		obj.transform.position = position;

		var textMesh = obj.GetComponent<TextMesh>();
		textMesh.text = text;
		// Must follow the text assignment, since it wraps the text already on the mesh to
		// maxLenInWorldUnits.
		textMesh.wordWrapInPlace(maxLenInWorldUnits);
		textMesh.alignment = align;
		textMesh.anchor = anchor;
	}

	public override void leave ()
	{
		GameObject.Destroy(obj);
	}

	public TutorialStepDrawableWrappedText setAlign (TextAlignment align)
	{
		this.align = align;
		return this;
	}

	public TutorialStepDrawableWrappedText setAnchor (TextAnchor anchor)
	{
		this.anchor = anchor;
		return this;
	}
}

[System.Serializable]
public class TutorialStepDrawableText : TutorialStepDrawableWrappedText
{
	public TutorialStepDrawableText (Vector3 position, string text) : base(position, text, TutorialMananger.instance.prefabText)
	{
		//do nothing.
	}

	public TutorialStepDrawableText (Vector3 position, string text, float maxLenInWorldUnits) : base(position, text, maxLenInWorldUnits, TutorialMananger.instance.prefabText)
	{
		//do nothing;
	}
}
	
[System.Serializable]
public class TutorialStepDrawableTextWithBackground : TutorialStepDrawableWrappedText
{
	public TutorialStepDrawableTextWithBackground (Vector3 position, string text) : base(position, text, TutorialMananger.instance.prefabTextWithBackground)
	{
		//do nothing.
	}

	public TutorialStepDrawableTextWithBackground (Vector3 position, string text, float maxLenInWorldUnits) : base(position, text, maxLenInWorldUnits, TutorialMananger.instance.prefabTextWithBackground)
	{
		//do nothing;
	}

	public override void enter ()
	{
		base.enter();

		var mesh = obj.GetComponent<TextMesh>();
		// Measured after base.enter, so the size covers the translated, wrapped text.
		Vector2 textSize = mesh.calcTextSize(mesh.text);

		var background = obj.transform.Find("background").gameObject;

		// The same 20 serves as the mesh border and, as 20/128 = 0.15625, as the UV border. The
		// centre UV rect therefore spans 0.15625 to 0.84375 on both axes, and the mesh is the text
		// size plus 20 in each dimension.
		float borderSize = 20.0f;
		Rect uvOut = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		Rect uvCenter = new Rect(borderSize / 128.0f, borderSize / 128.0f, (1.0f - borderSize / 128.0f - borderSize / 128.0f), (1.0f - borderSize / 128.0f - borderSize / 128.0f));
		background.GetComponent<MeshFilter>().mesh = MeshGenerator.generate3x3(
			textSize.x + borderSize, textSize.y + borderSize,
			borderSize, 
			borderSize,
			borderSize, 
			borderSize, uvOut, uvCenter);
	}
}
