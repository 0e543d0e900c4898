/*
 * Sets up an orthographic camera registered with an InputLayer, places SimpleButtons at world x
 * positions and drives fake touches through Engine.SetInput and Engine.Step, so taps take the same
 * path as real ones. tap turns a world x into a screen point through the camera, and touch sends a
 * Began frame, then an Ended frame. Every test calls setUp first. Tests that add Messenger
 * listeners call Messenger.Cleanup at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// Taps through InputLayer, as the screens receive them.
public class InputTests
{
    /// <summary>
    /// Set by setUp and read by tap, so a test has to call setUp before it taps.
    /// </summary>
    static Camera camera;

    static SimpleButton button(string name, float x, string message)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, 0);
        // The sprite is added before SimpleButton. The first test expects a tap on the button to
        // reach the Messenger listener named by uiClickMessage.
        go.AddComponent<BatchedSprite>();
        var b = go.AddComponent<SimpleButton>();
        b.uiClickMessage = message;
        return b;
    }

    static void setUp()
    {
        StartTests.startEngine(null);
        camera = new GameObject("camera").AddComponent<Camera>();
        // An orthographic size of half the screen height makes one world unit one pixel. The
        // buttons at x ±150 therefore lie 150 pixels either side of the screen's centre.
        camera.orthographicSize = UnityEngine.Screen.height / 2f;
        camera.transform.position = new Vector3(0, 0, -100);
        new GameObject("screen").AddComponent<InputLayer>().addCamera(camera, 0);
    }

    static void tap(float x)
    {
        Vector3 point = camera.WorldToScreenPoint(new Vector3(x, 0, 0));
        touch(new Vector2(point.x, point.y));
    }

    /// A finger touches the screen point and lifts again in the next frame.
    internal static void touch(Vector2 point)
    {
        // The same Touch value is sent twice with only its phase changed, so Began and Ended come
        // at one position, one 1/30 s frame apart.
        var touch = new Touch { position = point, phase = TouchPhase.Began };
        Engine.SetInput(new[] { touch });
        Engine.Step(1f / 30);
        touch.phase = TouchPhase.Ended;
        Engine.SetInput(new[] { touch });
        Engine.Step(1f / 30);
    }

    [Fact]
    public void aTapReachesTheButtonThatWasHitAndADisabledButtonDoesNotFire()
    {
        setUp();
        var heard = new List<string>();
        Messenger.AddListener("left", () => heard.Add("left"));
        Messenger.AddListener("right", () => heard.Add("right"));
        button("left", -150, "left");
        var right = button("right", 150, "right");
        StartTests.run(0.1f);

        tap(150);
        tap(-150);
        Assert.Equal(new[] { "right", "left" }, heard);

        right.isEnabled = false;
        tap(150);
        // x 0 lies between the two buttons and hits neither. The count stays at two: neither the
        // disabled button nor empty space adds a message.
        tap(0);
        Assert.Equal(2, heard.Count);
        Messenger.Cleanup();
    }

    [Fact]
    public void aNumberedNameTapsTheObjectThatShowPrintsWithThatNumber()
    {
        setUp();
        var heard = new List<string>();
        Messenger.AddListener("first", () => heard.Add("first"));
        Messenger.AddListener("second", () => heard.Add("second"));
        var row = new GameObject("row");
        new GameObject("b").transform.parent = row.transform;
        button("b", -150, "first").transform.parent = row.transform;
        button("b", 150, "second").transform.parent = row.transform;
        StartTests.run(0.1f);

        // Three children of row are named b: the plain object, then the "first" button, then the
        // "second" one. The assertion expects #2 to reach the third of them.
        GameScreenTests.tap("row/b#2");
        Assert.Equal(new[] { "second" }, heard);
        Messenger.Cleanup();
    }

    [Fact]
    public void aSecondTapSoonAfterIsADoubleTapAndALoneTapASingleOne()
    {
        setUp();
        int single = 0, twice = 0;
        var b = button("card", 0, null);
        b.evClick += () => single++;
        b.evDoubleClick += () => twice++;
        StartTests.run(0.1f);

        tap(0);
        tap(0);
        // Waiting twice the double-click time gives a held-back single click time to fire. Zero
        // singles therefore shows that the two taps became one double tap.
        StartTests.run(InputLayer.DOUBLE_CLICK_TIME * 2);
        Assert.Equal(0, single);
        Assert.Equal(1, twice);

        tap(0);
        StartTests.run(InputLayer.DOUBLE_CLICK_TIME * 2);
        Assert.Equal(1, single);
        Assert.Equal(1, twice);
    }
}
