/*
 * Shows a modal popup with one centred button or two side buttons, sizing a nine-slice background
 * to the word-wrapped message and sending a button touch to its stored callback. The static show
 * methods store callbacks, lay out the content and activate the object. Activation registers the
 * popup camera with the input layer and deactivation removes it. Touch handlers tint a pressed
 * button, and a touch ending on any button hides the popup before that button's callback runs.
 * While shown, Update re-registers the camera whenever the input layer has lost it.
 */
using UnityEngine;

using System;

public class SystemPopup : MonoBehaviour
{
    public string sfxButtonClick;
    public static SystemPopup instance;
    public Material buttonNormal;
    public Material buttonActive;
    public GameObject background;
    public TextMesh text;
    public GameObject buttonOne;
    public TextMesh buttonOneText;
    public GameObject buttonTwo;
    public TextMesh buttonTwoText;
    public GameObject buttonCenter;
    public TextMesh buttonCenterText;
    public Camera myCamera;
    /// <summary>
    /// Layout sizes in the text mesh's local units. The border is also divided by 128 to get the
    /// texture slice inset, so 40 gives 0.3125 of the texture on each side.
    /// </summary>
    public float border = 40;
    public float buttonAreaH = 60;
    public float minWidth = 250;
    public float maxWidth = 500;

    /// <summary>
    /// Each show method writes only the callbacks for its own buttons, so values from earlier
    /// popups stay stored. They are unreachable because the unused buttons have their colliders
    /// disabled.
    /// </summary>
    private Action callbackOne;
    private Action callbackTwo;
    private Action callbackCenter;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Does nothing until a popup has run Awake. Only the message and button label are displayed.
    /// </summary>
    public static void showWithOneButton(string title, string message, string button, Action callback)
    {
        if (instance != null)
        {
            instance.callbackCenter = callback;
            instance.setContentOneButton(message, button);
            // Activating runs OnEnable, which registers the popup camera for input.
            instance.gameObject.SetActiveRecursively(true);
        }
    }

    public static void showWithTwoButtons(string title, string message, string buttonOne, Action callbackOne, string buttonTwo, Action callbackTwo)
    {
        if (instance != null)
        {
            instance.callbackOne = callbackOne;
            instance.callbackTwo = callbackTwo;
            instance.setContentTwoButtons(message, buttonOne, buttonTwo);
            instance.gameObject.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// OnEnable and OnDisable are paired so the popup receives touches only while it is active.
    /// </summary>
    void OnEnable()
    {
        this.activateInput();
    }

    void OnDisable()
    {
        this.deaktivateInput();
    }

    private void activateInput()
    {
        if (InputLayer.instance != null)
        {
            InputLayer.instance.addCamera(this.myCamera, ApplicationDefines.LAYER_SYSTEM_POPUP, ApplicationDefines.INPUT_DEPTH_SYSTEM_POPUP);
        }
        else
        {
            Log.instance().writeWarning("POPUP", "there is no input layer present");
        }
    }

    private void deaktivateInput()
    {
        if (InputLayer.instance != null)
        {
            InputLayer.instance.removeCamera(this.myCamera);
        }
    }
	
	/// <summary>
	/// Runs only while the popup is active, so rebinding happens only while it is shown.
	/// </summary>
	void Update ()
    {
        // Hack to activate camera of this GUIView, since it is sometimes deactivated
        if (InputLayer.instance != null && InputLayer.instance.findCameraByLayerNr(ApplicationDefines.LAYER_SYSTEM_POPUP) == null)
        {
            Log.instance().writeWarning("POPUP", "rebinding camera to input layer");
            this.activateInput();
        }
	}

    /// <summary>
    /// Every position is first reset to a fixed base, because the offsets below are added to it;
    /// without the reset, repeated calls would drift. Button labels sit 10 units further along
    /// negative z than their buttons.
    /// </summary>
    private void setContentBase(string message, float border, float buttonAreaH)
    {
        this.text.transform.localPosition = new Vector3(0, 0, -10);
        this.buttonOne.transform.localPosition = new Vector3(0, 0, -10);
        this.buttonTwo.transform.localPosition = new Vector3(0, 0, -10);
        this.buttonCenter.transform.localPosition = new Vector3(0, 0, -10);
        this.buttonOneText.transform.localPosition = new Vector3(0, 0, -20);
        this.buttonTwoText.transform.localPosition = new Vector3(0, 0, -20);
        this.buttonCenterText.transform.localPosition = new Vector3(0, 0, -20);

        text.text = message;
        text.wordWrapInPlace(maxWidth);
        Vector2 textSize = text.calcTextSize(text.text);
        // Example: text 300x100, border 40, button area 60 gives a background of 380 by 100+120+60
        // = 280. A width under minWidth is raised to minWidth, and the height is never clamped.
        Vector2 backgroundSize = new Vector2(textSize.x + 2 * border, textSize.y + 3 * border + buttonAreaH);
        if (backgroundSize.x < minWidth)
        {
            backgroundSize = new Vector2(minWidth, backgroundSize.y);
        }
        // With the example, textYDiff = 140-40-50 = 50, so the text's top edge is one border below
        // the top. buttonYDiff = -140+40+30 = -70, so the button row's bottom is one border above
        // the bottom.
        var textYDiff = backgroundSize.y / 2 - border - textSize.y / 2;
        var buttonYDiff = -backgroundSize.y / 2 + border + buttonAreaH / 2;
        this.text.transform.localPosition = this.text.transform.localPosition + new Vector3(0, textYDiff, 0);
        this.buttonCenter.transform.localPosition = this.buttonCenter.transform.localPosition + new Vector3(0, buttonYDiff, 0);
        this.buttonCenterText.transform.localPosition = this.buttonCenterText.transform.localPosition + new Vector3(0, buttonYDiff, 0);
        // The two buttons are centred a quarter of the background width either side of the middle:
        // buttonOne at plus and buttonTwo at minus, ±95 for a width of 380.
        this.buttonOne.transform.localPosition = this.buttonOne.transform.localPosition + new Vector3(backgroundSize.x / 4, buttonYDiff, 0);
        this.buttonOneText.transform.localPosition = this.buttonOneText.transform.localPosition + new Vector3(backgroundSize.x / 4, buttonYDiff, 0);
        this.buttonTwo.transform.localPosition = this.buttonTwo.transform.localPosition + new Vector3(-backgroundSize.x / 4, buttonYDiff, 0);
        this.buttonTwoText.transform.localPosition = this.buttonTwoText.transform.localPosition + new Vector3(-backgroundSize.x / 4, buttonYDiff, 0);

        var outerRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        // UV rectangles for the nine-slice mesh. The inner rect keeps the border/128 inset on
        // every side, so with border 40 it spans 0.3125 to 0.6875.
        var innerRect = new Rect(border / 128, border / 128, 1 - border / 128 - border / 128, 1 - border / 128 - border / 128);
        this.background.GetComponent<MeshFilter>().mesh = MeshGenerator.generate3x3(
            backgroundSize.x,
            backgroundSize.y,
            border,
            border,
            border,
            border,
            outerRect,
            innerRect
        );
    }

    /// <summary>
    /// Hidden buttons have both renderer and collider turned off, so they can neither be seen nor
    /// hit.
    /// </summary>
    private void setContentOneButton(string message, string button)
    {
        this.setContentBase(message, border, buttonAreaH);
        this.buttonOne.renderer.enabled = false;
        this.buttonOneText.renderer.enabled = false;
        this.buttonOne.collider.enabled = false;
        this.buttonTwo.renderer.enabled = false;
        this.buttonTwoText.renderer.enabled = false;
        this.buttonTwo.collider.enabled = false;
        this.buttonCenter.renderer.enabled = true;
        this.buttonCenterText.renderer.enabled = true;
        this.buttonCenter.collider.enabled = true;
        this.buttonCenterText.text = button;
    }

    private void setContentTwoButtons(string message, string leftButton, string rightButton)
    {
        this.setContentBase(message, border, buttonAreaH);
        this.buttonOne.renderer.enabled = true;
        this.buttonOneText.renderer.enabled = true;
        this.buttonOne.collider.enabled = true;
        this.buttonTwo.renderer.enabled = true;
        this.buttonTwoText.renderer.enabled = true;
        this.buttonTwo.collider.enabled = true;
        this.buttonCenter.renderer.enabled = false;
        this.buttonCenterText.renderer.enabled = false;
        this.buttonCenter.collider.enabled = false;
        this.buttonOneText.text = leftButton;
        this.buttonTwoText.text = rightButton;
    }

    /// <summary>
    /// Keeps the popup across scene loads and hides it until a show method activates it.
    /// Deactivating here also runs OnDisable, which removes the camera.
    /// </summary>
    private void Start()
    {
        DontDestroyOnLoad(this);
        this.gameObject.SetActiveRecursively(false);
    }

    private void handleActiveState(GameObject button, bool active)
    {
        button.renderer.material = active ? buttonActive : buttonNormal;
    }

    /// <summary>
    /// Clears every highlight when a touch leaves the popup.
    /// </summary>
    private void OnTouchLeft()
    {
        this.handleActiveState(buttonOne, false);
        this.handleActiveState(buttonTwo, false);
        this.handleActiveState(buttonCenter, false);

        Log.instance().write("TOUCH LEFT", gameObject);
    }

    /// <summary>
    /// Highlights only the button under the touch. Touches on the text or background are logged but
    /// change nothing.
    /// </summary>
    private void OnTouchBegin(InputLayer.Hit hit)
    {
        if (hit.gameObject == this.buttonOne)
        {
            this.handleActiveState(buttonOne, true);
        }
        if (hit.gameObject == this.buttonTwo)
        {
            this.handleActiveState(buttonTwo, true);
        }
        if (hit.gameObject == this.buttonCenter)
        {
            this.handleActiveState(buttonCenter, true);
        }

        Log.instance().write("TOUCH BEGIN " + hit, gameObject);
    }

    /// <summary>
    /// Broadcasts the configured sound message only when a non-empty name is set.
    /// </summary>
    private void sfxClick()
    {
        if (sfxButtonClick != null && sfxButtonClick.Length > 0)
        {
            Messenger.Broadcast(sfxButtonClick);
        }
    }

    private void OnTouchEnd(InputLayer.Hit hit)
    {
        this.handleActiveState(buttonOne, false);
        this.handleActiveState(buttonTwo, false);
        this.handleActiveState(buttonCenter, false);

        // The popup is hidden before the callback runs. A callback that opens another popup
        // therefore reactivates it afterwards instead of being hidden by this touch.
        if (hit.gameObject == this.buttonOne || hit.gameObject == this.buttonTwo || hit.gameObject == this.buttonCenter)
        {
            this.gameObject.SetActiveRecursively(false);
        }
        if (hit.gameObject == this.buttonOne && this.callbackOne != null)
        {
            sfxClick();
            this.callbackOne();
        }
        if (hit.gameObject == this.buttonTwo && this.callbackTwo != null)
        {
            sfxClick();
            this.callbackTwo();
        }
        if (hit.gameObject == this.buttonCenter && this.callbackCenter != null)
        {
            sfxClick();
            this.callbackCenter();
        }

        Log.instance().write("TOUCH END " + hit, gameObject);
    }
}
