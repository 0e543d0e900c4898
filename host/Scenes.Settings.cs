// The settings: on the game screen a button (and the phone's back key) brings a panel in over the overlay, with
// sound, music, speed and language, and quit, main menu and rules; the main menu has sound, music and language.
// A setting's button shows its value as its sprite: <name>_<value>.
using UnityEngine;

public static partial class Scenes
{
    static SimpleButton StateButton(string name, Transform parent, float x, float y, int states)
    {
        var button = Button(name, parent, x, y);
        button.GetComponent<BatchedSprite>().originalSize = new Vector2(90, 60);
        for (int i = 0; i < states; i++)
        {
            button.spriteStates.Add(name + "_" + i);
        }
        return button;
    }

    static void VolumeButton(string name, Transform parent, float x, float y, AudioController.VolumeType type, string message)
    {
        var sound = StateButton(name, parent, x, y, 4).gameObject.AddComponent<SoundButton>();
        sound.minVolume = 0;
        sound.maxVolume = 3;
        sound.startVolume = 3;
        sound.volumeType = type;
        sound.setVolumeMessage = message;
    }

    /// Sound, music and language: the settings that work on any screen.
    static void SettingsButtons(Transform parent, float x, float y)
    {
        VolumeButton("sfxButton", parent, x, y, AudioController.VolumeType.SFX, "sfxSetVolume");
        VolumeButton("mxButton", parent, x + 110, y, AudioController.VolumeType.MX, "mxSetVolume");
        // the translation table holds English and German
        var language = StateButton("languageButton", parent, x + 220, y, 2).gameObject.AddComponent<LanguageButton>();
        language.minValue = 0;
        language.maxValue = 1;
    }

    /// The game screen's settings panel and the button that opens and closes it, in front of the overlay.
    static void IngameSettings(Transform ui)
    {
        var toggle = Button("uiToggleSettingsMenu", ui, 370, 140, "uiToggleSettingsMenu");
        toggle.GetComponent<BatchedSprite>().originalSize = new Vector2(50, 40);
        toggle.transform.localPosition = new Vector3(370, 140, -300);
        toggle.gameObject.AddComponent<ClickByKey>().Key = KeyCode.Escape;

        var panel = Make("IngameSettingsMenu", ui);
        var pingPong = panel.AddComponent<PositionPingPong>();
        pingPong.basePosition = new Vector3(0, 0, -300);
        pingPong.awayPosition = new Vector3(0, 0, -1000); // behind the camera
        panel.AddComponent<IngameSettingsMenu>().uiToggleMessage = "uiToggleSettingsMenu";
        SettingsButtons(panel.transform, -220, 60);
        var speed = StateButton("speedButton", panel.transform, 110, 60, 5).gameObject.AddComponent<SpeedButton>();
        speed.minSpeed = 0;
        speed.maxSpeed = 4;
        string[] messages = { "uiQuitGame", "uiMainMenuScreen", "uiShowRules" };
        for (int i = 0; i < messages.Length; i++)
        {
            Button(messages[i], panel.transform, -110 + i * 110, -60, messages[i]).GetComponent<BatchedSprite>().originalSize = new Vector2(90, 60);
        }
    }
}
