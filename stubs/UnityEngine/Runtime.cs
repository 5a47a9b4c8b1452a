// Stand-in for the game engine's runtime services (Time, Input, Screen, Application, Debug, PlayerPrefs,
// TouchScreenKeyboard, Camera, Physics, colliders, AudioSource), which cannot be had here. There is no
// renderer, sound device or touch screen: the console player sets the input for single frames, types on
// the touch keyboard and prints what is shown and what plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }

    public static class Time
    {
        // A fixed step of 1/30 s a frame.
        public static float deltaTime { get { return 1f / 30f; } }
        public static float time { get; private set; }

        internal static void Advance() { time += deltaTime; }
        internal static void Reset() { time = 0f; }
    }

    public static class Input
    {
        static bool[] down = new bool[3], up = new bool[3];
        static KeyCode keyDown;

        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && keyDown == key; }

        // Set by the player for the next frame.
        public static void PressMouse(int button) { down[button] = true; }
        public static void ReleaseMouse(int button) { up[button] = true; }
        public static void PressKey(KeyCode key) { keyDown = key; }

        internal static void EndFrame()
        {
            Array.Clear(down, 0, 3);
            Array.Clear(up, 0, 3);
            keyDown = KeyCode.None;
        }
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class Application
    {
        // The loop ends after OnApplicationQuit.
        public static void Quit() { Engine.Quit(); }

        public static void OpenURL(string url) { Console.WriteLine("Opening URL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    // Strings and ints kept in the file that the player names, in memory where none is set.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string path;

        public static void UseFile(string file)
        {
            path = file;
            values = new Dictionary<string, object>();
            if (file == null || !File.Exists(file))
                return;
            foreach (KeyValuePair<string, JsonElement> kv in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
                values[kv.Key] = kv.Value.ValueKind == JsonValueKind.Number ? kv.Value.GetInt32() : kv.Value.GetString();
        }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; Save(); }
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }

        public static void Save()
        {
            if (path != null)
                File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    public enum TouchScreenKeyboardType { Default }

    // Open gives the keyboard that the player types on: visible while typing, then done.
    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard current;
        bool typing = true;

        public string text;
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public bool active { get { return typing; } set { typing = value && !done; } }

        public static bool isSupported { get { return true; } }
        public static bool visible { get { return current != null && current.typing; } }
        public static TouchScreenKeyboard Current { get { return current; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            current = new TouchScreenKeyboard { text = text ?? "" };
            return current;
        }

        // The player's done key.
        public void Finish()
        {
            done = true;
            typing = false;
        }
    }

    public class Camera : Behaviour
    {
        // The active camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        // A plain top-down projection about the camera's x and z: 100 pixels a unit, the screen's centre under
        // the camera, the ray straight down.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + (pos.x - Screen.width / 2f) / 100f, p.y, p.z + (pos.y - Screen.height / 2f) / 100f), Vector3.down);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3(Screen.width / 2f + (world.x - p.x) * 100f, Screen.height / 2f + (world.z - p.z) * 100f, p.y - world.y);
        }

        internal override void CopyFrom(Component source, Func<object, object> remap) { enabled = ((Camera)source).enabled; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        // Slab test against the box about the transform's position; false when missed or behind the ray.
        internal bool Hit(Ray ray, out float distance)
        {
            Vector3 c = transform.position + center, half = size / 2f;
            float near = 0f, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { c.x - half.x, c.y - half.y, c.z - half.z }, max = { c.x + half.x, c.y + half.y, c.z + half.z };
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                        return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                    return false;
            }
            distance = near;
            return true;
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            BoxCollider b = (BoxCollider)source;
            enabled = b.enabled;
            center = b.center;
            size = b.size;
        }
    }

    public static class Physics
    {
        // The nearest box collider on an active object whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (box.enabled && (layerMask & (1 << box.gameObject.layer)) != 0 && box.Hit(ray, out float distance)
                    && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { distance = distance, point = ray.origin + ray.direction * distance, collider = box };
                }
            }
            return found;
        }
    }

    public static class LayerMask
    {
        // Layer names by number, as the project's settings would name them.
        public static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(layerNames, layerName); }

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names)
                if (NameToLayer(n) >= 0)
                    mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    // No sound device: a source keeps isPlaying, a looping one until stopped, another for its clip's length.
    public class AudioSource : Behaviour
    {
        public bool loop;
        public float clipLength = 1f;
        float startedAt = -1f;

        public bool isPlaying { get { return startedAt >= 0f && (loop || Time.time - startedAt < clipLength); } }

        public void Play() { startedAt = Time.time; }
        public void Stop() { startedAt = -1f; }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            AudioSource a = (AudioSource)source;
            loop = a.loop;
            clipLength = a.clipLength;
            enabled = a.enabled;
        }
    }
}
