// A stand-in for the Unity engine: this class is the stand-in's own entry point for the host
// program, not part of the engine's API. The host registers its scenes by name, loads one, and
// runs frames; a frame sends the scripts the engine's messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string pendingScene;

        public static string sceneName { get; private set; }

        /// <summary>An exception that escapes a thread the scripts started is printed, and the game goes on.</summary>
        static Engine()
        {
            ExceptionHandling.SetUnhandledExceptionHandler(exception =>
            {
                Console.WriteLine(exception);
                return true;
            });
        }

        /// <summary>The current scene's objects, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> sceneObjects => objects;

        /// <summary>build makes the scene's objects; LoadScene and Application.LoadLevel call it.</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>The objects of the current scene are destroyed, then the named one is built.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
                gameObject.inScene = false;
            }
            objects.Clear();
            behaviours.Clear();
            started.Clear();
            pendingScene = null;
            sceneName = name;
            scenes[name]();
        }

        /// <summary>Takes a new object tree out of the scene, to serve as a prefab or resource.</summary>
        public static GameObject Asset(GameObject gameObject)
        {
            Remove(gameObject);
            return gameObject;
        }

        /// <summary>
        /// A pending level load; Start on each new active behaviour; FixedUpdate; Update; then
        /// OnPostRender for each enabled camera.
        /// </summary>
        public static void Frame()
        {
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
            Graphics.BeginFrame();
            for (int i = 0; i < behaviours.Count; i++)
            {
                if (IsActive(behaviours[i]) && started.Add(behaviours[i]))
                {
                    Send(behaviours[i], "Start");
                }
            }
            SendToStarted("FixedUpdate");
            SendToStarted("Update");
            foreach (GameObject gameObject in objects.ToArray())
            {
                Camera camera = gameObject.GetComponent<Camera>();
                if (camera != null && camera.enabled && gameObject.activeInHierarchy)
                {
                    camera.Render();
                }
            }
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationPause(true) to every behaviour.</summary>
        public static void Pause()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                Send(behaviour, "OnApplicationPause", true);
            }
        }

        internal static void Add(GameObject gameObject)
        {
            objects.Add(gameObject);
            gameObject.inScene = true;
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            if (behaviour.gameObject.inScene)
            {
                behaviours.Add(behaviour);
            }
        }

        internal static void Remove(GameObject root)
        {
            foreach (GameObject gameObject in root.Tree())
            {
                gameObject.inScene = false;
                objects.Remove(gameObject);
                behaviours.RemoveAll(behaviour => behaviour.gameObject == gameObject);
            }
        }

        static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (started.Contains(behaviour) && IsActive(behaviour))
                {
                    Send(behaviour, message);
                }
            }
        }

        static bool IsActive(MonoBehaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        /// <summary>
        /// Calls the script's method of that name, private or not, as the engine does; an
        /// exception is printed and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(type, message)] = method;
            }
            if (method == null || behaviour.gameObject.destroyed)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }
}
