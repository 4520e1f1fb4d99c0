// Stand-in for the engine's API: a particle system kept as data, its count simulated from game time (no real engine here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemCullingMode { Automatic }
    public enum ParticleSystemShapeType { Box = 5 }
    public enum ParticleSystemTrailMode { PerParticle }
    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemRenderSpace { View }

    // Modules are reference views onto the system: a change through a copy reaches the system.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public sealed class MainModule
        {
            /// <summary>
            /// playOnAwake and loop are only stored here: nothing starts the system when it wakes,
            /// so isPlaying stays false until Play, and emission never stops by itself. In Unity a
            /// system with playOnAwake starts on its own, and one without loop stops emitting after
            /// its duration.
            /// </summary>
            public bool playOnAwake = true, loop = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemCullingMode cullingMode;
        }

        [Serializable]
        public sealed class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
        }

        [Serializable]
        public sealed class ShapeModule
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType;
            public Vector3 scale = Vector3.one, position, rotation;
            public float randomDirectionAmount;
        }

        [Serializable]
        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x, y, z;
        }

        [Serializable]
        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [Serializable]
        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        [Serializable]
        public sealed class TrailModule
        {
            public bool enabled, worldSpace, dieWithParticles = true, sizeAffectsWidth = true, inheritParticleColor = true;
            public ParticleSystemTrailMode mode;
            public float ratio = 1f, lifetime = 1f, minVertexDistance = 0.2f;
            public MinMaxCurve widthOverTrail = 1f;
            public MinMaxGradient colorOverLifetime = Color.white;
            public int ribbonCount = 1;
        }

        public readonly MainModule main = new MainModule();
        public readonly EmissionModule emission = new EmissionModule();
        public readonly ShapeModule shape = new ShapeModule();
        public readonly VelocityOverLifetimeModule velocityOverLifetime = new VelocityOverLifetimeModule();
        public readonly ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public readonly SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
        public readonly TrailModule trails = new TrailModule();

        private readonly List<float> _lifeLeft = new List<float>();
        private float _simulatedTo, _toEmit;
        public bool isPlaying { get; private set; }

        // Brings the particles up to the current game time: ageing, then emission at the current rate spread over
        // the step, each particle aged from its moment of emission.
        private void Simulate()
        {
            float dt = Time.time - _simulatedTo;
            _simulatedTo = Time.time;
            if (dt <= 0f)
                return;
            for (int i = _lifeLeft.Count - 1; i >= 0; i--)
                if ((_lifeLeft[i] -= dt) <= 0f)
                    _lifeLeft.RemoveAt(i);
            if (!isPlaying || !emission.enabled)
                return;
            // Only constantMax is read, so a range or curve set on rateOverTime emits at its upper
            // constant, while Unity evaluates the range or curve.
            _toEmit += emission.rateOverTime.constantMax * dt;
            int n = (int)_toEmit;
            _toEmit -= n;
            Add(n, dt);
        }

        // Adds the youngest first; over a step of that span the i-th is (i + 0.5) / count of it old, and those
        // older than their lifetime are already gone.
        private void Add(int count, float span = 0f)
        {
            // Every particle gets the mean of the two lifetime constants and any curve is ignored,
            // while Unity picks each particle's lifetime between them.
            float life = (main.startLifetime.constantMin + main.startLifetime.constantMax) * 0.5f;
            for (int i = 0; i < count && _lifeLeft.Count < main.maxParticles; i++)
            {
                float age = span * (i + 0.5f) / count;
                if (age >= life)
                    break;
                _lifeLeft.Add(life - age);
            }
        }

        public int particleCount
        {
            get
            {
                Simulate();
                return _lifeLeft.Count;
            }
        }

        public void Play(bool withChildren = true)
        {
            Simulate();
            isPlaying = true;
        }

        public void Emit(int count)
        {
            Simulate();
            Add(count);
        }

        public void Clear(bool withChildren = true)
        {
            Simulate();
            _lifeLeft.Clear();
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public ParticleSystemRenderSpace alignment;
        public float cameraVelocityScale, velocityScale, lengthScale = 2f;
        public bool allowRoll = true;
        public Material trailMaterial;
    }
}
