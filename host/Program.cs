// The host example: it does Unity's part for the game. It builds the phone's first scene (AndroidObbDownloader,
// which goes on to bootstrap) and each scene the game loads, runs the frames, and turns typed lines into taps,
// key presses and keyboard text, printing what the screen shows.
//
//   tap NAME      a finger taps the object NAME (a name, the end of a path a/b, or an NGUI button's text)
//   double NAME   a finger taps the object NAME twice within the double-tap time
//   key KEY       a key goes down and up (escape)
//   type TEXT     the phone's keyboard enters TEXT and is done
//   wait SECONDS  the game runs on for that long
//   show          prints the texts, sprites and buttons on the screen
//   quit          ends the program
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main()
    {
        Engine.SceneBuilder = Scenes.Build;
        Scenes.RegisterPrefabs();
        Application.LoadLevel("AndroidObbDownloader");
        Run(2f);

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
            case "tap": Tap(argument, 1); break;
            case "double": Tap(argument, 2); break;
            case "key": Key(argument); break;
            case "type": Type(argument); break;
            case "wait":
                if (float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds)) Run(seconds);
                else Console.WriteLine("wait takes a number of seconds: wait SECONDS");
                break;
            case "show": ScreenView.Show(); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("commands: tap NAME, double NAME, key KEY, type TEXT, wait SECONDS, show, quit"); break;
            }
        }
        return 0;
    }

    /// The game runs on for that long.
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds && !Engine.QuitRequested; t += FrameTime)
        {
            Engine.Step(FrameTime);
            ScreenView.PrintMessages();
        }
    }

    /// A finger touches NAME that many times, one frame down and one up each, then the game runs on.
    static void Tap(string name, int taps)
    {
        Vector2? point = ScreenView.FindTapPoint(name);
        if (point == null)
        {
            return;
        }
        for (int i = 1; i <= taps; i++)
        {
            var touch = new Touch { fingerId = 0, position = point.Value, phase = TouchPhase.Began, tapCount = i };
            Engine.SetInput(new[] { touch });
            Engine.Step(FrameTime);
            touch.phase = TouchPhase.Ended;
            Engine.SetInput(new[] { touch });
            Engine.Step(FrameTime);
        }
        Run(1f);
    }

    static void Key(string name)
    {
        KeyCode key;
        if (!Enum.TryParse(name, true, out key))
        {
            Console.WriteLine("no key " + name);
            return;
        }
        Engine.SetInput(null, new[] { key });
        Engine.Step(FrameTime);
        Engine.SetInput(null, null, new[] { key });
        Engine.Step(FrameTime);
        Run(1f);
    }

    static void Type(string text)
    {
        if (Engine.Keyboard == null || !Engine.Keyboard.active)
        {
            Console.WriteLine("no keyboard is open");
            return;
        }
        Engine.Keyboard.text = text;
        Engine.Keyboard.done = true;
        Engine.Keyboard.active = false;
        Run(1f);
    }
}
