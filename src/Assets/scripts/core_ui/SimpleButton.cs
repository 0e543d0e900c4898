/*
 * The button's look and clicks come from three inputs: touch messages for the pressed state and
 * clicks, the isEnabled and spriteState properties, and an optional Messenger message that sets
 * isEnabled. Each change calls refresh, which picks one sprite name and hands it to the object's
 * BatchedSprite, keeping its size. Every click path goes through CallClickEvent, which does
 * nothing while the button is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * @brief a tappable button drawn by the BatchedSprite on its object
 *
 * A click fires evClick and broadcasts uiClickMessage; with someone listening to evDoubleClick, a single
 * click waits until it is clear that no second one follows. The sprite shows the pressed (spriteActive),
 * disabled (spriteDisabled) or normal look; a button with spriteStates shows the one of spriteState.
 */
public class SimpleButton : MonoBehaviour
{
    public event Action evClick;
    public event Action evDoubleClick;

    public string uiClickMessage;
    public string spriteNormal;
    public string spriteActive;
    public string spriteDisabled;
    public List<string> spriteStates = new List<string>();

    private bool enabledState = true;
    /// <summary>
    /// This is true from a touch beginning on this object until that touch ends or leaves, and it
    /// selects the pressed look.
    /// </summary>
    private bool pressed;
    private int state;
    private string enableMessage;

    public bool isEnabled
    {
        get { return enabledState; }
        set
        {
            enabledState = value;
            refresh();
        }
    }

    public int spriteState
    {
        get { return state; }
        set
        {
            state = value;
            refresh();
        }
    }

    /** @brief the name of a message<bool> that enables or disables this button */
    public string setEnableMessage
    {
        get { return enableMessage; }
        set
        {
            // The old message's listener is removed first, so the button never listens to two
            // messages.
            if (enableMessage != null)
            {
                Messenger.RemoveListener<bool>(enableMessage, onEnableMessage);
            }
            enableMessage = value;
            if (enableMessage != null)
            {
                Messenger.AddListener<bool>(enableMessage, onEnableMessage);
            }
        }
    }

    private void onEnableMessage(bool enable)
    {
        // Unity's overloaded comparison makes a destroyed button equal null, so a late message
        // does not touch it.
        if (this != null)
        {
            isEnabled = enable;
        }
    }

    private void Start()
    {
        refresh();
    }

    public void replaceStringInAllSpriteNames(string oldValue, string newValue)
    {
        spriteNormal = replace(spriteNormal, oldValue, newValue);
        spriteActive = replace(spriteActive, oldValue, newValue);
        spriteDisabled = replace(spriteDisabled, oldValue, newValue);
        for (int i = 0; i < spriteStates.Count; i++)
        {
            spriteStates[i] = replace(spriteStates[i], oldValue, newValue);
        }
        refresh();
    }

    private static string replace(string name, string oldValue, string newValue)
    {
        return string.IsNullOrEmpty(name) ? name : name.Replace(oldValue, newValue);
    }

    private void refresh()
    {
        var sprite = GetComponent<BatchedSprite>();
        if (sprite == null)
        {
            return;
        }
        // With spriteStates the state is clamped into range, so state 5 with three states shows
        // the last one. Disabled wins over pressed, and each overrides only when its sprite name
        // is set.
        string name = spriteStates.Count > 0 ? spriteStates[Mathf.Clamp(state, 0, spriteStates.Count - 1)] : spriteNormal;
        if (!enabledState && !string.IsNullOrEmpty(spriteDisabled))
        {
            name = spriteDisabled;
        }
        else if (pressed && !string.IsNullOrEmpty(spriteActive))
        {
            name = spriteActive;
        }
        // An empty name leaves the sprite showing what it showed before.
        if (!string.IsNullOrEmpty(name))
        {
            sprite.setSpriteAndKeepSize(name);
        }
    }

    /** @brief clicks the button as a tap would */
    public void CallClickEvent()
    {
        if (!enabledState)
        {
            return;
        }
        // The click sound plays even when nothing is subscribed to evClick and uiClickMessage is
        // empty.
        Messenger.Broadcast("sfxButtonClick");
        if (evClick != null)
        {
            evClick();
        }
        if (!string.IsNullOrEmpty(uiClickMessage))
        {
            Messenger.Broadcast(uiClickMessage);
        }
    }

    private void OnTouchBegin(InputLayer.Hit hit)
    {
        if (hit.gameObject == gameObject)
        {
            pressed = true;
            refresh();
        }
    }

    private void OnTouchLeft()
    {
        pressed = false;
        refresh();
    }

    private void OnTouchEnd(InputLayer.Hit hit)
    {
        pressed = false;
        refresh();
    }

    private void OnTouchClick(InputLayer.Hit hit)
    {
        // Without a double-click listener a plain click fires at once; with one,
        // OnTouchSingleClick fires it instead, so one tap never counts twice.
        if (hit.gameObject == gameObject && evDoubleClick == null)
        {
            CallClickEvent();
        }
    }

    private void OnTouchSingleClick(InputLayer.Hit hit)
    {
        if (hit.gameObject == gameObject && evDoubleClick != null)
        {
            CallClickEvent();
        }
    }

    private void OnTouchDoubleClick(InputLayer.Hit hit)
    {
        // evDoubleClick is called directly, not through CallClickEvent, so the enabled check has
        // to be repeated here.
        if (hit.gameObject == gameObject && enabledState && evDoubleClick != null)
        {
            evDoubleClick();
        }
    }

    private void OnDestroy()
    {
        // Setting this to null removes the Messenger listener, so the messenger no longer calls
        // into this destroyed button.
        setEnableMessage = null;
    }
}
