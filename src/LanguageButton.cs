/*
 * Cycles the language on each click, applies it through Tr and stores it under "language". Sprite
 * state numbers double as Tr.Language values, starting from the current language.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour
{
    private SimpleButton button;

    public int minValue;
    public int maxValue;

    private void Start() {
        button = GetComponent<SimpleButton>();
        button.evClick += click;

        button.spriteState = (int)Tr.getLanguage();
    }

    private void OnDestroy() {
        button.evClick -= click;
    }

    private void click() {
        int spriteState = button.spriteState;
        spriteState++;
        // Wraps to minValue after maxValue: with min 0 and max 2, state 2 becomes 3, exceeds max,
        // and resets to 0.
        if(spriteState > maxValue) {
            spriteState = minValue;
        }
        button.spriteState = spriteState;

        updateLanguage();
    }

    private void updateLanguage() {
        Tr.setLanguage((Tr.Language)button.spriteState);

        StorageManager.getInstance().setIntValue("language", button.spriteState);
    }
}
