/*
 * Tests drive the game screen frame by frame through the engine, opening the settings panel with
 * Escape and firing its buttons. They then check the stored settings, the live audio volumes and
 * animation timing. The speed test times one move of the role phases back before and after the
 * speed change and compares the two durations. The last test builds an AudioController by hand
 * with two generated clips and counts "musicNearlyFinished" broadcasts while it switches between
 * them.
 */
using UnityEngine;
using Xunit;

/// The game screen's settings panel as the host builds it.
public class SettingsTests
{
    static void escape()
    {
        // Escape goes in the third input array, and one 1/30 s frame lets the screen read it.
        Engine.SetInput(null, null, new[] { KeyCode.Escape });
        Engine.Step(1f / 30);
    }

    static void click(string button)
    {
        // The click is fired on the component directly, so the named button must be findable in
        // the scene or the call fails on null.
        GameObject.Find(button).GetComponent<SimpleButton>().CallClickEvent();
    }

    static float secondsOfMovingRolesBack(CommonGameOutput output)
    {
        bool done = false;
        float start = Time.time;
        output.movePhasesBack(() => done = true, true);
        // The loop has no frame limit, so the callback passed to movePhasesBack must run at some
        // point for this to return.
        while (!done)
        {
            Engine.Step(1f / 30);
        }
        return Time.time - start;
    }

    [Fact]
    public void theBackKeyOpensThePanelThatHoldsTheGameAndItsButtonsChangeTheStoredSpeedAndVolume()
    {
        GameScreenTests.loadGameScreen(GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        StartTests.run(6f);
        var output = GameObject.Find("IPhoneGameOutput").GetComponent<CommonGameOutput>();
        // The baseline is taken at the default speed, before the panel changes anything.
        float normal = secondsOfMovingRolesBack(output);

        escape();
        Assert.True(GameManager.isPaused());
        click("speedButton");
        click("sfxButton");
        Assert.Equal(3, StorageManager.getInstance().getIntValue("animation_speed_setting"));
        Assert.Equal(0f, StorageManager.getInstance().getFloatValue("sfxVolume"));
        Assert.Equal(0f, AudioController.Instance.GetVolume(AudioController.VolumeType.SFX));
        // While the game is paused, the move's callback must not run, even across 5 seconds of
        // frames.
        bool held = true;
        output.movePhasesBack(() => held = false, true);
        StartTests.run(5f);
        Assert.True(held);

        escape();
        StartTests.run(0.1f);
        Assert.False(held);
        // A second Escape unpauses the game. The callback then runs within 0.1 s, and the new
        // duration must be about half the baseline: a 1.0 s baseline allows 0.4 to 0.6 s.
        Assert.InRange(secondsOfMovingRolesBack(output) / normal, 0.4f, 0.6f);
    }

    [Fact]
    public void theMusicButtonTurnsThePlayingMusicDownToNothingAndUpAgain()
    {
        GameScreenTests.loadGameScreen(GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        StartTests.run(1f);
        var music = GameObject.Find("Music").GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        click("mxButton");
        StartTests.run(0.1f);
        Assert.Equal(0f, music.volume);
        click("mxButton");
        StartTests.run(0.1f);
        // The second click brings the volume back to one third, compared to three decimal places.
        Assert.Equal(1f / 3, music.volume, 3);
    }

    [Fact]
    public void musicSwitchedBeforeItsEndAnnouncesOnlyTheEndOfTheMusicPlayingNow()
    {
        StartTests.startEngine(scene => { });
        Scenes.RegisterPrefabs();
        var audio = new GameObject("AudioController").AddComponent<AudioController>();
        audio.m_AudioObject = Resources.Load("host/AudioObject");
        foreach (var name in new[] { "first", "second" })
        {
            var item = new AudioItem();
            item.m_AudioName = name;
            // Each clip has 480000 samples at 8000 Hz on one channel, which is 60 seconds of
            // music.
            item.m_AudioClip = AudioClip.Create(name, 60 * 8000, 1, 8000, false);
            audio.m_MusicAudioItemList.Add(item);
        }
        int announced = 0;
        Callback heard = () => announced++;
        Messenger.AddListener("musicNearlyFinished", heard);
        StartTests.run(0.1f);

        // "first" starts near 0.1 s and is switched at about 20 s. Its own end would fall near 60
        // s, inside the next 50 s run, so any announcement left over from it would show. "second"
        // starts near 20 s and ends near 80 s, inside the final 15 s run, so exactly one
        // announcement is expected.
        Messenger.Broadcast("switch music", "first");
        StartTests.run(20f);
        Messenger.Broadcast("switch music", "second");
        StartTests.run(50f);
        int beforeTheSecondEnds = announced;
        StartTests.run(15f);
        Messenger.RemoveListener("musicNearlyFinished", heard);

        Assert.Equal(0, beforeTheSecondEnds);
        Assert.Equal(1, announced);
    }
}
