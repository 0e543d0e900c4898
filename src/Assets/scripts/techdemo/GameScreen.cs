/*
 * Sets up the game scene in Awake: caps the frame rate, publishes this object as the static
 * instance, and attaches the UI router, cheat handler and input layer to its own game object.
 */
using UnityEngine;

using sanjuan;
public class GameScreen : MonoBehaviour {
	public static GameScreen instance;
	protected InputLayer inputLayer;
	public Camera orthogonalCamera;
	public Camera tutorialCamera;

	// Use this for initialization
	void Awake () {
		// avoid vsync artifacts...
		Application.targetFrameRate = ApplicationDefines.FPS_LIMIT;
		
		instance = this;
		this.gameObject.AddComponent<UIRouter>();
		this.gameObject.AddComponent<Cheat>();
		this.inputLayer = this.gameObject.AddComponent<InputLayer>();
		// The tutorial camera is registered with the tutorial layer and its own input depth, and
		// the main orthogonal camera with layer 0.
		this.inputLayer.addCamera(tutorialCamera, ApplicationDefines.LAYER_TUTORIAL, ApplicationDefines.INPUT_DEPTH_TUTORIAL);
		this.inputLayer.addCamera(orthogonalCamera, 0, ApplicationDefines.INPUT_DEPTH_MAIN);
		InputLayer.instance.isActive();
	}
}
