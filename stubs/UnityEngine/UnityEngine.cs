// Stand-in for the Unity engine (UnityEngine): the first part, with what the game core calls.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Object
    {
        public string name { get; set; }
        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        public GameObject() { name = "New Game Object"; }
        public GameObject(string name) { this.name = name; }
    }

    /// The console stands for Unity's log window; it goes to standard error, apart from what the screen shows.
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void Log(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message, Object context) { Console.Error.WriteLine(message); }
    }

    public static class Time
    {
        public static float time;
        public static int frameCount;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static float value { get { return (float)random.NextDouble(); } }
        public static int Range(int min, int max) { return random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }
}
