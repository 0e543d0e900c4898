/*
 * Selection is stored per button. Setting selected to true finds every SimpleRadioButton in the
 * scene with the same group string and deselects it, then shows spriteSelected or
 * spriteUnselected. Buttons in different groups never affect each other.
 */
using UnityEngine;

/** @brief one of a group of buttons of which one is selected; a tap selects it and deselects the others */
public class SimpleRadioButton : MonoBehaviour
{
    public string group = "";
    public string spriteSelected;
    public string spriteUnselected;
    public bool isEnabled = true;

    private bool isSelected;

    public bool selected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;
            if (value)
            {
                // Each selection scans the scene's objects. The others are set to false, which
                // does not search again, so the recursion stops after one level.
                foreach (SimpleRadioButton other in FindObjectsOfType(typeof(SimpleRadioButton)))
                {
                    if (other != this && other.group == group)
                    {
                        other.selected = false;
                    }
                }
            }
            var sprite = GetComponent<BatchedSprite>();
            string name = value ? spriteSelected : spriteUnselected;
            if (sprite != null && !string.IsNullOrEmpty(name))
            {
                sprite.setSpriteAndKeepSize(name);
            }
        }
    }

    private void OnTouchClick(InputLayer.Hit hit)
    {
        if (hit.gameObject == gameObject && isEnabled)
        {
            Messenger.Broadcast("sfxButtonClick");
            // Tapping an already selected button selects it again and still plays the sound.
            selected = true;
        }
    }
}
