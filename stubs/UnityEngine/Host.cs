// Stand-in for Unity's runtime services: Time, Input (set by the host), Application (save folders from a
// setting), Resources (files under the Resources folder beside the build; other assets are blank
// placeholders), Screen, Debug and the coroutine yield instructions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return Engine.FrameTime; } }
        public static float realtimeSinceStartup { get { return Engine.time; } }
    }

    public enum KeyCode
    {
        None,
        Escape,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public float deltaTime;
        public TouchPhase phase;
    }

    // input is what the host sets; the one-frame events clear after each frame
    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        static readonly bool[] _button = new bool[3];
        static readonly bool[] _down = new bool[3];
        static readonly bool[] _up = new bool[3];

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyUp(KeyCode key) { return _keysUp.Contains(key); }
        public static bool GetMouseButton(int button) { return _button[button]; }
        public static bool GetMouseButtonDown(int button) { return _down[button]; }
        public static bool GetMouseButtonUp(int button) { return _up[button]; }

        public static void SetKeyUp(KeyCode key) { _keysUp.Add(key); }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (_button[button] == pressed)
                return;
            _button[button] = pressed;
            (pressed ? _down : _up)[button] = true;
        }

        internal static void EndFrame()
        {
            _keysUp.Clear();
            Array.Clear(_down);
            Array.Clear(_up);
        }

        internal static void Clear()
        {
            EndFrame();
            Array.Clear(_button);
            touches.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // what the host reads back: the last address opened, and a quit request
        public static string openedURL;
        public static bool quitRequested;

        // the save folders come from ARCHERY_DATA_PATH and ARCHERY_CACHE_PATH, else from the user's home
        public static string persistentDataPath { get { return Folder("ARCHERY_DATA_PATH", "data"); } }
        public static string temporaryCachePath { get { return Folder("ARCHERY_CACHE_PATH", "cache"); } }

        static string Folder(string setting, string name)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".archery", name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public class AudioClip : Object
    {
        // a blank clip's length: a short sound
        public float length = 1.0f;
    }

    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }

    // a file under Resources/ beside the build is a TextAsset; any other asset is a blank placeholder,
    // its kind taken from its folder: Sound/ a clip, Font/ a font, Sprite/ a sprite, else a prefab
    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path)
        {
            if (_loaded.TryGetValue(path, out Object found) && found != null)
                return found;
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            Object asset;
            if (file != null)
                asset = new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
            else if (path.StartsWith("Sound/"))
                asset = new AudioClip { name = path };
            else if (path.StartsWith("Font/"))
                asset = new Font { name = path };
            else if (path.StartsWith("Sprite/"))
                asset = new Sprite { name = path };
            else
                asset = Engine.Asset(Path.GetFileName(path));
            _loaded[path] = asset;
            return asset;
        }

        public static Object[] LoadAll(string path)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
                return new Object[0];
            return Directory.GetFiles(dir).Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).ToArray();
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
}
