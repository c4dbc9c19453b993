// Stand-in for the engine's input, time and saved settings, which can't be had here: the host
// sets the input before each frame, and Down and Up hold only in the frame of the change.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Alpha0 = 48,
        Alpha9 = 57,
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), heldBefore = new HashSet<string>();
        static bool mouse, mouseBefore;

        public static Vector3 mousePosition { get; private set; }
        public static bool anyKeyDown => held.Except(heldBefore).Any() || GetMouseButtonDown(0);

        // The host's calls: keys by name ("0"-"9", "`", "space"...), the mouse in pixels.
        public static void SetKey(string key, bool down)
        {
            if (down)
            {
                held.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }

        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouse = down;
        }

        public static bool GetKeyDown(string name) => held.Contains(name) && !heldBefore.Contains(name);
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(((char)key).ToString());
        public static bool GetMouseButtonDown(int button) => mouse && !mouseBefore;
        public static bool GetMouseButton(int button) => mouse;
        public static bool GetMouseButtonUp(int button) => !mouse && mouseBefore;

        internal static void EndFrame()
        {
            heldBefore.Clear();
            heldBefore.UnionWith(held);
            mouseBefore = mouse;
        }
    }

    public static class Time
    {
        internal static double scaled, unscaled;

        public static float timeScale = 1;
        public static float deltaTime { get; private set; }
        public static float time => (float)scaled;
        public static float unscaledTime => (float)unscaled;

        internal static void Advance()
        {
            deltaTime = timeScale / 60f;
            scaled += deltaTime;
            unscaled += 1 / 60f;
        }
    }

    // Kept in a small text file in the working folder, a "key=value" a line.
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";

        public static int GetInt(string key, int defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            var values = Load();
            values[key] = value;
            File.WriteAllLines(path, values.Select(pair => $"{pair.Key}={pair.Value}"));
        }

        public static void DeleteAll()
        {
            File.Delete(path);
        }

        static Dictionary<string, int> Load()
        {
            return File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Split('='))
                .ToDictionary(pair => pair[0], pair => int.Parse(pair[1])) : new Dictionary<string, int>();
        }
    }
}
