// A stand-in for the Unity engine: input, time, screen, application, resources and logging, with
// the members that the game's scripts and the example host call. The host sets the input state
// before each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, RightControl }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        /// <summary>The keys held in this frame, and the touches on the screen.</summary>
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static readonly List<Touch> touches = new List<Touch>();
        public static bool leftMouseButton;
        public static Vector3 mousePosition { get; set; }

        static HashSet<KeyCode> keysLastFrame = new HashSet<KeyCode>();

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>True only in the first frame that the key is held.</summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !keysLastFrame.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && leftMouseButton;

        internal static void EndFrame()
        {
            keysLastFrame = new HashSet<KeyCode>(keys);
        }
    }

    /// <summary>One FixedUpdate a frame, so both steps are the same.</summary>
    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public enum RuntimePlatform { WindowsEditor, Android }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        public static string persistentDataPath { get; set; }

        /// <summary>The scene registered under that name replaces the current one before the next frame.</summary>
        public static void LoadLevel(string name)
        {
            Engine.pendingScene = name;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>For the host: what Load gives for that path.</summary>
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        /// <summary>
        /// Gives the main asset: for a texture imported as a sprite, registered as its Sprite,
        /// that is the texture.
        /// </summary>
        public static Object Load(string path)
        {
            Object asset = Load<Object>(path);
            return asset is Sprite sprite ? sprite.texture : asset;
        }

        /// <summary>Gives the asset of that type at the path, a sprite's Sprite itself included.</summary>
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>Nothing is drawn.</summary>
    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }
    }
}
