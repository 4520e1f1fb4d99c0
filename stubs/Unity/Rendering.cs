// Stand-in for the engine's API: renderers, materials, shaders, lights, render settings and post volumes, kept as data (no real engine here).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

    [Serializable]
    public struct RenderingLayerMask
    {
        public uint value;
        public static implicit operator RenderingLayerMask(uint v) => new RenderingLayerMask { value = v };
        public static implicit operator uint(RenderingLayerMask m) => m.value;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        internal static readonly Dictionary<string, Shader> Declared = new Dictionary<string, Shader>();
        internal readonly HashSet<int> properties = new HashSet<int>();

        // Ids stay stable across EngineHost.Reset: the game caches them in static fields.
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
                Ids[name] = id = Ids.Count + 1;
            return id;
        }

        public static Shader Find(string name) => Declared.TryGetValue(name, out Shader s) ? s : null;
    }

    public class Material : Object
    {
        public Shader shader { get; }
        public int renderQueue = (int)RenderQueue.Geometry;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            _colors = new Dictionary<int, Color>(source._colors);
            _floats = new Dictionary<int, float>(source._floats);
            _keywords = new HashSet<string>(source._keywords);
        }

        public bool HasProperty(int id) => shader.properties.Contains(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public void SetColor(int id, Color c) => _colors[id] = c;
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
        public Color GetColor(int id) => _colors.TryGetValue(id, out Color c) ? c : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetFloat(int id, float v) => _floats[id] = v;
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public uint renderingLayerMask = 1u;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        private Material[] _materials = new Material[0];
        private bool _ownCopies;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                _materials = new[] { value };
                _ownCopies = false;
            }
        }

        // The renderer's own copies, made on first use; sharedMaterial then gives the first copy.
        public Material[] materials
        {
            get
            {
                if (!_ownCopies)
                {
                    for (int i = 0; i < _materials.Length; i++)
                        if (_materials[i] != null)
                            _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                    _ownCopies = true;
                }

                return (Material[])_materials.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode;
        public static Color ambientLight;
        public static bool fog;
        public static FogMode fogMode;
        public static Color fogColor;
        public static float fogDensity;
        public static Material skybox;

        static RenderSettings() => Reset();

        internal static void Reset()
        {
            ambientMode = AmbientMode.Skybox;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = Color.gray;
            fogDensity = 0.01f;
            skybox = null;
        }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here, while Unity's call schedules an update of the environment lighting
        /// from the current settings.
        /// </summary>
        public static void UpdateEnvironment() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ShadowCastingMode { Off, On }
    public enum RenderQueue { Geometry = 2000, Transparent = 3000 }
    public enum BlendMode { One = 1, SrcAlpha = 5 }

    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T value) { this.value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public abstract class VolumeComponent { }

    public sealed class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Adding a type that is already in the profile appends a second instance, which TryGet
        /// never returns because it stops at the first match; Unity throws
        /// InvalidOperationException in that case.
        /// </summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t)
                {
                    component = t;
                    return true;
                }

            component = null;
            return false;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        public readonly VolumeParameter<float> intensity = new VolumeParameter<float>(0f), threshold = new VolumeParameter<float>(0.9f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public readonly VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public readonly VolumeParameter<float> postExposure = new VolumeParameter<float>(0f), contrast = new VolumeParameter<float>(0f), saturation = new VolumeParameter<float>(0f);
        public readonly VolumeParameter<Color> colorFilter = new VolumeParameter<Color>(Color.white);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public readonly VolumeParameter<float> temperature = new VolumeParameter<float>(0f), tint = new VolumeParameter<float>(0f);
    }
}
