// A plain stand-in for the Unity engine, written for these scripts: maths, random numbers, the
// frame clock, the screen size, logging to standard output, Application and the attributes the
// scripts carry.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>From min up to, not including, max.</summary>
        public static int Range(int min, int max)
        {
            lock (random)
            {
                return min >= max ? min : random.Next(min, max);
            }
        }

        public static float Range(float min, float max) => min + value * (max - min);

        public static float value
        {
            get
            {
                lock (random)
                {
                    return (float)random.NextDouble();
                }
            }
        }

        /// <summary>An opaque colour from a hue, saturation and value picked within the ranges.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Range(hueMin, hueMax) % 1f * 6f;
            float s = Range(saturationMin, saturationMax);
            float v = Range(valueMin, valueMax);
            float f = h - (float)Math.Floor(h);
            float p = v * (1f - s);
            float q = v * (1f - s * f);
            float t = v * (1f - s * (1f - f));
            switch ((int)h)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
    }

    /// <summary>The frame clock, set by EngineLoop.RunFrame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>Writes one line per call to standard output.</summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args));
        public static void LogError(object message) => Write("Error: " + (message?.ToString() ?? "Null"));
        public static void LogException(Exception exception, Object context) => LogException(exception);

        /// <summary>The exception's type and message, and where it was thrown.</summary>
        public static void LogException(Exception exception)
        {
            string trace = (exception.StackTrace ?? "").TrimStart();
            int end = trace.IndexOf('\n');
            string place = end < 0 ? trace : trace.Substring(0, end);
            Write("Exception: " + exception.GetType().FullName + ": " + exception.Message + (place.Length > 0 ? " (" + place.Trim() + ")" : ""));
        }

        private static void Write(string line)
        {
            lock (gate)
            {
                Console.Out.WriteLine(line.TrimEnd().Replace("\r", "").Replace('\n', ' '));
            }
        }
    }

    public static class Application
    {
        /// <summary>Stand-in only: the URL last given to OpenURL.</summary>
        public static string LastOpenedUrl { get; internal set; }

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
