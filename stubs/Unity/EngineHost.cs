// Not engine API: the host's handle on the engine stand-in (load a scene, run frames, reset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static bool _runtimeInitialized;

        public static bool QuitRequested { get; internal set; }

        static partial void OnFrameStart();
        static partial void OnFrameEnd();
        static partial void OnReset();

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void LoadScene(Action build)
        {
            bool first = !_runtimeInitialized;
            _runtimeInitialized = true;
            List<MethodInfo> init = first ? FindRuntimeInitializers() : new List<MethodInfo>();
            foreach (MethodInfo m in init.Where(m => LoadType(m) != RuntimeInitializeLoadType.AfterSceneLoad)) m.Invoke(null, null);
            Runtime.UnloadScene();
            Runtime.Loading = true;
            try
            {
                build();
            }
            finally
            {
                Runtime.Loading = false;
            }
            Runtime.WakeLoaded();
            foreach (MethodInfo m in init.Where(m => LoadType(m) == RuntimeInitializeLoadType.AfterSceneLoad)) m.Invoke(null, null);
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            Runtime.CreatingPrefab = true;
            try
            {
                return new GameObject(name, components);
            }
            finally
            {
                Runtime.CreatingPrefab = false;
            }
        }

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            // Time moves by the step given, 1/60 s by default, not by the real elapsed time as in
            // Unity.
            Time.Advance(deltaTime);
            OnFrameStart();
            Runtime.RunFrame();
            OnFrameEnd();
        }

        public static void Reset()
        {
            Runtime.Clear();
            Resources.Clear();
            Time.Clear();
            QuitRequested = false;
            _runtimeInitialized = false;
            // The screen goes back to a fixed 1920 by 1080, while Unity reports the actual window
            // or display size.
            SetScreenSize(1920, 1080);
            OnReset();
        }

        private static RuntimeInitializeLoadType LoadType(MethodInfo m) =>
            m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType;

        // Order of the load types as the engine runs them: subsystems first, scene-load last.
        private static int Rank(MethodInfo m) => LoadType(m) switch
        {
            RuntimeInitializeLoadType.SubsystemRegistration => 0,
            RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
            RuntimeInitializeLoadType.BeforeSplashScreen => 2,
            RuntimeInitializeLoadType.BeforeSceneLoad => 3,
            _ => 4,
        };

        private static List<MethodInfo> FindRuntimeInitializers()
        {
            string engine = typeof(Object).Assembly.GetName().Name;
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            foreach (Assembly a in assemblies.ToList())
            {
                if (!a.GetReferencedAssemblies().Any(r => r.Name == engine)) continue;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    try { assemblies.Add(Assembly.Load(r)); }
                    catch (System.IO.FileNotFoundException) { }
                }
            }
            var result = new List<MethodInfo>();
            foreach (Assembly a in assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine)))
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) result.Add(m);
                    }
                }
            }
            return result.OrderBy(Rank).ToList();
        }
    }
}
