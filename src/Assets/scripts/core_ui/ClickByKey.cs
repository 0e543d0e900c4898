/*
 * Lets the release of a key, Escape by default, fire a button's click. Start binds clickAction to
 * a SimpleButton if there is one, else to a UIButtonMessage, and logs an error when neither is
 * found. Update invokes the action on key-up and does nothing when none was bound.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class ClickByKey : MonoBehaviour
{
    public KeyCode Key = KeyCode.Escape;

    private Action clickAction;

    // Use this for initialization
    void Start()
    {
        var c = GetComponent<SimpleButton>();
        if (c != null)
        {
            clickAction += c.CallClickEvent;
            return;
            
        }
        var btn = GetComponent<UIButtonMessage>();
        if (btn != null)
        {
            clickAction += btn.Send;
            return;
        }
        Log.instance().writeError("ClickByKey", "no button component found");
    }

    void Update()
    {
        if (Input.GetKeyUp(Key))
        {
            if (clickAction != null)
            {
                clickAction();
            }
        }
    }
}
