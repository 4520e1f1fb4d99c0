// Stand-in for the engine's API: Time, Screen, Application, Debug, Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            deltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Unlike Unity, where Quit closes the running player, this stub only sets a flag on
        /// EngineHost.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        /// <summary>
        /// The context argument is ignored here, while Unity uses it to highlight that object in
        /// the Console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
        /// <summary>
        /// DrawRay draws nothing in this stub, while Unity draws the ray as a line in the Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Only types that a TextAsset can be assigned to are loaded, read as text from a Resources
        /// folder beside the executable, and other types give null, while Unity loads any asset
        /// type.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string key = "load:" + path;
            if (Loaded.TryGetValue(key, out Object cached) && cached != null) return (T)cached;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            if (files.Length == 0) return null;
            Array.Sort(files, StringComparer.Ordinal);
            var asset = new TextAsset(File.ReadAllText(files[0])) { name = Path.GetFileName(path) };
            Loaded[key] = asset;
            return asset as T;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + ":" + path;
            if (Loaded.TryGetValue(key, out Object cached) && cached != null) return (T)cached;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            Loaded[key] = asset;
            return asset;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Runtime.Objects)
            {
                if (o is T t && !o.m_Dead) list.Add(t);
            }
            return list.ToArray();
        }

        internal static void Clear() => Loaded.Clear();
    }
}
