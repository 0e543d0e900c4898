using UnityEngine;

/// <summary>
/// Add this script to any component that should be aligned to 
/// the border of the screen. For this to work, the object
/// needs to implement the interface Alignable.
/// </summary>
[AddComponentMenu("Core/Align")]
public class Align : MonoBehaviour {
	public enum Horizontal { LEFT, KEEP, RIGHT };
	public enum Vertial { TOP, KEEP, BOTTOM };
	public Horizontal horizontal = Align.Horizontal.KEEP;
	public Vertial vertial = Align.Vertial.KEEP;
	public Vector2 border = Vector2.zero;

	// Use this for initialization
	void Start () {
		refresh();
	}

	private Alignable findAlignableComponent() {
		Component[] components = gameObject.GetComponents<MonoBehaviour>();
		foreach (Component component in components) {
			Alignable alignable = component as Alignable;
			if (alignable != null) {
				return alignable;
			}
		}
		return null;
	}

	private void refresh() {
		Alignable alignable = findAlignableComponent();
		if (alignable == null) {
			Log.instance().writeError("ALIGN", "object need to implement Alignable");
			return;
		}

		Camera cam = Camera.main;
		float screenWidth = cam.GetScreenWidth();
		float screenHeight = cam.GetScreenHeight();

		switch (horizontal) {
		case Horizontal.LEFT:
			alignable.setXPositionInScreenSpace(alignable.getScreenSize().x/2 + border.x);
			break;
		case Horizontal.RIGHT:
			alignable.setXPositionInScreenSpace(screenWidth - alignable.getScreenSize().x/2 - border.x);
			break;
		}
		switch (vertial) {
		case Vertial.TOP:
			alignable.setYPositionInScreenSpace(screenHeight - alignable.getScreenSize().y/2 - border.y);
			break;
		case Vertial.BOTTOM:
			alignable.setYPositionInScreenSpace(alignable.getScreenSize().y/2 + border.y);
			break;
		}
	}

	// Update is called once per frame
	void Update () {
		refresh();
	}
}
