/*
 * Helpers give each test a fresh engine and a fresh data directory, and advance time at 30 frames
 * per second. The tests cover the start chain from the first scene to the main menu, the console
 * host reading commands, the rules camera scrolling, and the card atlas render. Parallel test runs
 * are switched off because all tests share the static Engine and the singletons it builds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The program's start, as the host runs it: the phone's first scene, the bootstrap scene's object, then the main menu.
public class StartTests
{
    internal static void startEngine(Action<string> sceneBuilder)
    {
        // A new Guid per call keeps stored settings from one test out of the next.
        Environment.SetEnvironmentVariable("SANJUAN_DATA", Path.Combine(Path.GetTempPath(), "sanjuan-tests-" + Guid.NewGuid()));
        Engine.Reset();
        Engine.SceneBuilder = sceneBuilder;
    }

    internal static void run(float seconds)
    {
        // Steps about seconds × 30 frames: 0.5 s gives 15 frames, though float accumulation can
        // add one.
        for (float t = 0; t < seconds; t += 1f / 30)
        {
            Engine.Step(1f / 30);
        }
    }

    [Fact]
    public void theFirstSceneGoesOnToBootstrapWhichSetsUpTheServicesAndLoadsTheMainMenu()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German is the current culture only while startup runs. The later check expects the
        // language chosen during startup to be German.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        startEngine(scene =>
        {
            // The builder adds only the single object each of these two scenes needs. Any other
            // scene, MainMenu included, loads with nothing from it.
            if (scene == "AndroidObbDownloader") new GameObject("AndroidObbDownloader").AddComponent<AndroidObbDownloader>();
            if (scene == "bootstrap") new GameObject("Bootstrap").AddComponent<Bootstrap>();
        });
        Application.LoadLevel("AndroidObbDownloader");
        run(0.5f);
        System.Globalization.CultureInfo.CurrentCulture = culture;

        Assert.Equal("MainMenu", Application.loadedLevelName);
        var names = Engine.AllObjects().Select(o => o.name).ToList();
        Assert.Contains("_SOUNDROUTER", names);
        Assert.Contains("Ingame_Log", names);
        Assert.Contains("Immersive_Mode", names);
        Assert.DoesNotContain("Bootstrap", names);
        Assert.NotNull(GameObject.Find("_SOUNDROUTER").GetComponent<SoundRouter>());
        Assert.Equal(Tr.Language.GERMAN, Tr.getLanguage());
        // The language lives in Tr beyond this test, so it is set back to English for the tests
        // that follow.
        Tr.setLanguage(Tr.Language.ENGLISH);
    }

    [Fact]
    public void theHostAnswersAWaitWithoutANumberAndReadsOn()
    {
        startEngine(null);
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        var printed = new StringWriter();
        // The script sends a bare "wait", a "wait" with a word instead of a number, then "show" to
        // print the screen and "quit" to end Main with 0.
        Console.SetIn(new StringReader("wait\nwait soon\nshow\nquit\n"));
        Console.SetOut(printed);
        try
        {
            Assert.Equal(0, Program.Main());
        }
        finally
        {
            // Restoring the console in finally keeps it from staying redirected if Main throws.
            Console.SetIn(input);
            Console.SetOut(output);
        }
        Assert.Contains("--- screen (MainMenu) ---", printed.ToString());
    }

    [Fact]
    public void theRulesScrollTheirCameraToTheChosenSection()
    {
        startEngine(Scenes.Build);
        Scenes.RegisterPrefabs();
        Application.LoadLevel("bootstrap");
        run(0.5f);
        Messenger.Broadcast("uiStartRules");
        run(1.5f);
        var text = (VisualTextItem)UnityEngine.Object.FindObjectOfType(typeof(VisualTextItem));
        var camera = GameObject.FindGameObjectWithTag("ScrollingCam").transform;
        float start = camera.position.y;

        // Setting the flag starts the scroll, and the test only checks that the camera's height
        // changed.
        text.scrollToAnchor = true;
        run(0.5f);

        Assert.NotEqual(start, camera.position.y);
    }

    [Fact]
    public void theCardAtlasIsMadeWithAShader()
    {
        // The coroutine is drained in one go without stepping frames, and its progress and
        // completion callbacks are ignored.
        var render = CardTextureGenerator.instance.renderCards(progress => { }, () => { });
        while (render.MoveNext())
        {
        }

        Assert.NotNull(CardTextureGenerator.instance.getTexture(sanjuan.CardDefinition.Type.Armenhaus).material.shader);
    }
}
