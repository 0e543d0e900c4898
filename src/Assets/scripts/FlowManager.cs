using System;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

public class FlowManager : MonoBehaviour {
    /// <summary>
    /// Singleton instance of this class.
    /// </summary>
    public static FlowManager instance;

    /// <summary>
    /// The camera used to compare coordinates in 2d screen space.
    /// </summary>
    public Camera inputCamera;           

    /// <summary>
    /// Card pool for this flow manager
    /// </summary>
    public CardPool cardPool;

    /// <summary>
    /// Card Details colllider in the middle of the flow (optional)
    /// </summary>
    public CardDetails middleCard;

    /// <summary>
    /// Backing variable for isOpen property
    /// </summary>
    private bool _isOpen;

    /// <summary>
    /// Flow open close fade time
    /// </summary>
    public float fadeTime = 0.2f;

    /// <summary>
    /// Flow ("card band") depth of field (Z position)
    /// </summary>
    public float depth = 50f;

    /// <summary>
    /// Gap size between the cards in the flow. Usually less thank cardWidth/2+cardSeparationThreshold.
    /// </summary>
    public float gapSize = 50f;
    
    /// <summary>
    /// "Traction" selector for the flow. the normalized coordinates are multiplied by swipeSpeed, etc.
    /// </summary>
    public float swipeSpeed = 250f;
    public float swipeSpeedTreshold = 2f;
    public float swipeFastSpeed = 3f;

    /// <summary>
    /// Mouse/Touch Input variables.
    /// </summary>
    private Vector2 touchStartPosition;
    private float touchStartTime;
    private bool inputProcessing;
    private bool inputProcessHandled;

    /// <summary>
    /// Event invoked when the flow is closed (and fade out appears)
    /// </summary>
    public event Action evClose;

    /// <summary>
    /// Event invoked when the flow is opened (and fade in appears)
    /// </summary>
    public event Action evOpen;

    /// <summary>
    /// Event invoked when the underlying list of cards change
    /// </summary>
    public event Action evListChanged;

    public bool isOpen {
        get { return _isOpen; }
    }

    public IList<Card> cards {
        get {
            return cardPool.cards;
        }
        set {
            cardPool.cards = value;
        }
    }

    /// <summary>
    /// Called when unity has started this class
    /// </summary>
    void Awake() {
        // This is set in Awake so other components can reach it from their Start. If several
        // exist, the last one to wake wins.
        instance = this;
    }

    /// <summary>
    /// Called when the unity scene has been loaded
    /// </summary>
    void Start() {
        InputLayer.instance.addCamera(inputCamera, ApplicationDefines.LAYER_PERSPECTIVE, ApplicationDefines.INPUT_DEPTH_FLOW);

        cardPool.evObjectCreated += (obj) => {
            Tuple<float, float> minMaxIndex = Flow.findMinMaxIndex();
            Flow flow = obj.AddComponent<Flow>();
            // One past the current highest index, so a newly created card is placed after every
            // existing card.
            flow.index = minMaxIndex.b + 1;
            flow.basePosition = transform.position;
            flow.depth = depth;
            flow.gapSize = gapSize;    
        };
            
        cardPool.evListChanged += (objects) => {
            // position elements according to their created order
            float pos = objects.Count;
            // Starts at minus half the count so the cards sit around zero in list order, e.g. 4
            // cards get -2, -1, 0, 1 and 5 cards get -2.5 through 1.5.
            float hpos = pos / 2f * (-1);
            Flow.syncWithList(objects);
            foreach( var obj in objects) {
                Flow flow = obj.GetComponent<Flow>();
                flow.moveTo(hpos);
                hpos++;
            }
            Flow.centerAndAdjustToGrid();

            // propagate event externally
            if(evListChanged!=null){
                evListChanged();
            }
        };
            
        // register ui global events
        Messenger.AddListener("uiFlowButtonClick", () => {
            toggle();    
        });
        Messenger.AddListener("uiCloseButtonClick", () => {
            close();    
        });
        Messenger.AddListener<GameObject>("uiRequestingWholeScreen", (gameObject) => {
            // coOpen broadcasts this with its own object, so the flow closes only when another
            // screen asks for the whole screen.
            if(gameObject!=this.gameObject){
                close();
            }   
        });
    }

    /// <summary>
    /// Toggle the selector flow (opens if closed, closes if opened)
    /// </summary>
    public void toggle() {
        if (_isOpen) {
            close();
        } else {
            open();
        }
    }

    /// <summary>
    /// Get current context as defined by the underlying card pool
    /// </summary>
    public AbstractCard.Context getCurrentCardContext() {
        if (cardPool == null) {
            return AbstractCard.Context.UNKNOWN;
        }
        return cardPool.context;
    }

    /// <summary>
    /// Open the flow with specific cards and context
    /// </summary>
    public void openWithCards(List<Card> cards, AbstractCard.Context context) {
        // The context is set before open(), because open() broadcasts the current card context.
        cardPool.context = context;
        cardPool.cards = cards;
        open();
    }

    /// <summary>
    /// Opening fade in co-routine
    /// </summary>
    /// <returns>The open co-routine.</returns>
    /// <param name="fadeTime">Fade time.</param>
    System.Collections.IEnumerator coOpen(float fadeTime) {
        // While the flow is already open this does nothing, so pause and fade run once per open.
        // Only then is coClose's unpause reached.
        if (!_isOpen) {
            GameManager.pause();
            Overlay.instance.fadeIn();
            Messenger.Broadcast<GameObject>("uiRequestingWholeScreen", gameObject);
            inputProcessing = false;    
            _isOpen = true;
            if (middleCard != null) {
                middleCard.gameObject.SetActiveRecursively(true);
            }
            refresh();
            yield return new WaitForSeconds(fadeTime);
            if(evOpen!=null){
                evOpen();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Closing fade out co-routine
    /// </summary>
    /// <returns>The close co-routine.</returns>
    /// <param name="fadeTime">Fade time.</param>
    System.Collections.IEnumerator coClose(float fadeTime) {
        if (_isOpen) {
            inputProcessing = false;
            _isOpen = false;
            // The pool is emptied on close, so the middle card is cleared on the following
            // refresh.
            cardPool.cards = null;
            if (middleCard != null) {
                middleCard.gameObject.SetActiveRecursively(false);
            }
            refresh();
            Overlay.instance.fadeOut();
            GameManager.unpause();
            yield return new WaitForSeconds(fadeTime);
            if (evClose != null) {
                evClose();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Start opening fade in co-routine
    /// </summary>
    void open() {
        Messenger.Broadcast<AbstractCard.Context>("flowOpenWithContext", getCurrentCardContext());
        StartCoroutine(coOpen(fadeTime));
    }

    /// <summary>
    /// Start closing fade out co-routine
    /// </summary>
    public void close() {
        StartCoroutine(coClose(fadeTime));
    }

    /// <summary>
    /// Called periodically by unity as the engine ticks.
    /// </summary>
    void Update() {
        refresh();
    }

    /// <summary>
    /// Actual Update() method implementation. refresh() might be invoked to refresh dependent components.
    /// </summary>
    void refresh() {
        // When closed, this still runs while the input layer is active, so the refresh in coClose
        // can clear the middle card.
        if (!InputLayer.instance.isActive() && !_isOpen) {
            return;
        }
        if (middleCard != null) {
            // if there is no list, hide the card completely
            if (cardPool.cards != null && cardPool.cards.Count > 0) {
                Flow flow = Flow.findNearestToScreenCenter();
                // The nearest card counts as centred only within 0.2 of index zero. While the band
                // is between cards, the middle card is cleared.
                if (Mathf.Abs(flow.index) < 0.2f) {
                    if (flow.gameObject != null) {
                        if (flow.gameObject.GetComponent<AbstractCard>() != null) {
                            middleCard.card = flow.gameObject.GetComponent<AbstractCard>().card;
                            middleCard.refresh();
                        } else {
                            middleCard.card = null;
                        }
                    } else {
                        middleCard.card = null;
                    }
                } else {
                    middleCard.card = null;
                }
            } else {
                middleCard.card = null;
            }
            middleCard.refresh();
        }
        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch(0);
            float normalizedTouchY = touch.position.y / Screen.height;

            if (touch.phase == TouchPhase.Moved) {
                // While a touch is moving, it is used only between 20% and 70% of the screen
                // height. The return also skips the rest of this refresh for that frame.
                if (normalizedTouchY < 0.2f || normalizedTouchY > 0.7f) {
                    return;
                }
            }

            // normalize movements [-1, 1]
            float normalizedFingerDelta = touch.deltaPosition.x / inputCamera.pixelWidth;
            // The delta is a fraction of the camera width, tripled. A 100 px drag on a 1000 px
            // wide camera gives 0.3, and 0.3 times a swipeSpeed of 250 moves the band 75.
            normalizedFingerDelta *= 3f;
            Log.instance().write("touch delta: " + touch.deltaPosition.x + " / pixelWidth: "+inputCamera.pixelWidth+" = normalized: "+normalizedFingerDelta);
                    
            switch (touch.phase) {
            case TouchPhase.Began:
                touchStartPosition = touch.position;
                touchStartTime = Time.time;
                inputProcessHandled = false;
                inputProcessing = true;            
                break;
            case TouchPhase.Moved:
                Flow.moveAll(normalizedFingerDelta * swipeSpeed, true);
                break;
            case TouchPhase.Ended:
                // An end is handled only after a Began on this flow. Opening and closing reset
                // inputProcessing, so a touch that spans a toggle is not flung.
                if(inputProcessHandled || !inputProcessing) {
                    break;
                }
                inputProcessing = false;
                // calculate velocity
                float distance = (touch.position - touchStartPosition).magnitude;
                float inputTime = Time.time - touchStartTime;
                // Speed in screen widths per second, e.g. a 540 px swipe over 0.5 s on a 1080 px
                // wide screen gives 1.0.
                float normalizedVelocity = (distance / Screen.width) / inputTime;
                // Direction comes from horizontal travel only, but the magnitude uses the full
                // distance including vertical movement.
                float finalSpeed = Mathf.Sign(touch.position.x - touchStartPosition.x) * System.Math.Abs(normalizedVelocity); 

                Flow.moveAll(finalSpeed, false);
                    
                Tuple<float, float> minMaxIndex = Flow.findMinMaxIndex();
                float minIndex = minMaxIndex.a;
                float maxIndex = minMaxIndex.b;
                // After a fling, a band that has left every card on one side of zero is shifted
                // back so its last or first card sits at zero.
                if (maxIndex < 0) {                        
                    Flow.moveAll(-maxIndex, false);
                } else if (minIndex > 0) {                       
                    Flow.moveAll(-minIndex, false);
                }
                break;
            }
        }
    }

    /// <summary>
    /// A click event
    /// </summary>
    void OnTouchClick(InputLayer.Hit hit) {
    }

}
