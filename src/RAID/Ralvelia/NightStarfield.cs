/*
 * Shows shooting stars at night as a small world-space particle system that is built entirely in
 * code. A WeatherEventRunner made from the inspector schedule is ticked every LateUpdate, and its
 * TargetActivity is eased into a visibility value that scales both the steady emission rate and
 * the chance of random bursts. Awake must run first: it finds or adds the ParticleSystem,
 * validates the schedule, configures the modules and materials, and only then sets the ready flag
 * that LateUpdate checks. Start binds the runner to the day-night module and starts playback, and
 * OnDestroy unbinds it.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    // Ночные падающие звёзды: небольшой локальный рой, собранный из маленьких частиц.
    // Шанс и длительность задаются расписанием в инспекторе.
    [DisallowMultipleComponent]
    public sealed class NightStarfield : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private DayNightModule _dayNight;

        /// <summary>
        /// These initializer values replace the class defaults of WeatherEventSchedule, so a fresh
        /// component runs at night only, with a 70% start chance, for 20 to 45 seconds.
        /// </summary>
        [Header("Event Schedule")]
        [SerializeField] private WeatherEventSchedule _schedule = new()
        {
            night = true,
            startChance = 0.70f,
            durationSeconds = new Vector2(20f, 45f),
            stopOutsideAllowedPhases = true
        };

        /// <summary>
        /// Used as the scale of the box emitter, so stars start anywhere inside a 70 by 16 by 30
        /// box around the object, scaled with the hierarchy.
        /// </summary>
        [Header("Spawn volume (local)")]
        [SerializeField] private Vector3 _spawnSize = new Vector3(70f, 16f, 30f);

        /// <summary>
        /// The flight and look fields are read only in ConfigureParticleSystem during Awake, so
        /// editing them during play does not change the particle system.
        /// </summary>
        [Header("Flight")]
        [SerializeField] private Vector2 _speedRange = new Vector2(35f, 70f);
        [SerializeField] private Vector2 _lifetimeRange = new Vector2(1.2f, 2.4f);
        [SerializeField] private Vector2 _sizeRange = new Vector2(0.35f, 0.9f);
        /// <summary>
        /// Normalized before use; if its squared length is 0.001 or less (a length under about
        /// 0.03), a fixed default direction is used instead.
        /// </summary>
        [SerializeField] private Vector3 _flightDirection = new Vector3(-1f, -0.12f, 0.2f);
        /// <summary>
        /// Widens the per-axis velocity ranges. The y axis uses 0.4 and 0.15 of it and z uses 0.35
        /// of it, so stars spread most along x.
        /// </summary>
        [SerializeField] private float _directionJitter = 0.25f;

        [Header("Look")]
        [SerializeField] private Color _starColor = new Color(0.95f, 0.98f, 1f, 1f);
        [SerializeField] private float _trailLifetime = 0.55f;
        [SerializeField] private float _trailWidth = 0.85f;
        [SerializeField] private float _stretchVelocityScale = 0.04f;
        [SerializeField] private float _stretchLengthScale = 2.2f;

        [Header("Rate")]
        [Tooltip("Сколько пролётов в секунду, пока событие активно.")]
        [SerializeField] private float _rateAtFullNight = 0.45f;
        /// <summary>
        /// Scaled by visibility and frame time each frame, so at full visibility this is roughly
        /// the expected number of bursts per second.
        /// </summary>
        [SerializeField] private float _burstChancePerSecond = 0.10f;
        /// <summary>
        /// Both ends are inclusive: with 1 and 3, a burst emits 1, 2 or 3 stars.
        /// </summary>
        [SerializeField] private Vector2Int _burstCount = new Vector2Int(1, 3);

        private ParticleSystem _particles;
        private WeatherEventRunner _runner;
        private float _visibility;
        /// <summary>
        /// Set at the end of Awake, so LateUpdate does nothing until the particle system is
        /// configured.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// Creates the runner if it is called before Awake; Start binds again to whatever module is
        /// set by then.
        /// </summary>
        public void Bind(DayNightModule dayNight)
        {
            _dayNight = dayNight;
            EnsureRunner().Bind(_dayNight);
        }

        /// <summary>
        /// Creates the runner lazily, so Bind, Awake and Start can call it in any order and all
        /// share one instance built from the current schedule object.
        /// </summary>
        private WeatherEventRunner EnsureRunner()
        {
            if (_runner == null)
                _runner = new WeatherEventRunner(_schedule);
            return _runner;
        }

        private void Awake()
        {
            // Adding a ParticleSystem also adds its ParticleSystemRenderer, which the setup below
            // fetches.
            _particles = GetComponent<ParticleSystem>();
            if (_particles == null)
                _particles = gameObject.AddComponent<ParticleSystem>();

            // A null schedule falls back to the class defaults: night only, with a 40% start
            // chance.
            if (_schedule == null)
                _schedule = new WeatherEventSchedule();
            // The schedule is validated in place before the runner is created, so the runner sees
            // the clamped chance and duration.
            _schedule.Validate();
            EnsureRunner();

            // EnsureMaterials keeps any material already assigned on the renderer.
            ConfigureParticleSystem();
            EnsureMaterials();
            _ready = true;
        }

        private void OnDestroy()
        {
            _runner?.Unbind();
        }

        private void Start()
        {
            if (_dayNight == null)
                _dayNight = FindFirstObjectByType<DayNightModule>();

            EnsureRunner().Bind(_dayNight);
            // Playback is started here because playOnAwake is off; passing true plays child
            // systems too.
            _particles.Play(true);
        }

        private void LateUpdate()
        {
            if (!_ready || _particles == null)
                return;

            // The runner is ticked before its target is read, so this frame's target is current.
            // Without a runner the target is 0 and the stars fade out.
            _runner?.Tick();
            float target = _runner != null ? _runner.TargetActivity : 0f;
            // At 2.5 per second, visibility climbs from 0 to 1 in 0.4 seconds and falls back just
            // as fast.
            _visibility = Mathf.MoveTowards(_visibility, target, Time.deltaTime * 2.5f);

            var emission = _particles.emission;
            // At full visibility this is 0.45 stars per second, about one every 2.2 seconds; at
            // half visibility it is 0.225.
            emission.rateOverTime = _rateAtFullNight * _visibility;

            // Near zero, stars already in flight are cleared at once instead of finishing, and no
            // bursts are rolled.
            if (_visibility <= 0.01f)
            {
                if (_particles.particleCount > 0)
                    _particles.Clear(true);
                return;
            }

            if (_burstChancePerSecond > 0f)
            {
                // Example: at 60 frames per second and full visibility, 0.10 × 1 × 0.0167 gives
                // about a 0.17% chance per frame, close to 0.1 bursts per second.
                float chance = _burstChancePerSecond * _visibility * Time.deltaTime;
                if (Random.value < chance)
                    _particles.Emit(Random.Range(_burstCount.x, _burstCount.y + 1));
            }
        }

        private void ConfigureParticleSystem()
        {
            var main = _particles.main;
            main.playOnAwake = false;
            main.loop = true;
            // World simulation keeps each star on its path even if the object moves after the star
            // spawns.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.maxParticles = 48;
            main.startLifetime = new ParticleSystem.MinMaxCurve(_lifetimeRange.x, _lifetimeRange.y);
            // With a start speed of zero, all motion comes from the velocity-over-lifetime module
            // below.
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(_sizeRange.x, _sizeRange.y);
            main.startColor = _starColor;
            main.startRotation = 0f;
            main.gravityModifier = 0f;
            main.cullingMode = ParticleSystemCullingMode.Automatic;

            var emission = _particles.emission;
            emission.enabled = true;
            emission.rateOverTime = 0f;

            var shape = _particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = _spawnSize;
            shape.position = Vector3.zero;
            shape.rotation = Vector3.zero;
            shape.randomDirectionAmount = 0f;

            Vector3 baseDir = _flightDirection.sqrMagnitude > 0.001f
                ? _flightDirection.normalized
                : new Vector3(-1f, -0.12f, 0.2f);
            float jitter = _directionJitter;
            float minSpeed = _speedRange.x;
            float maxSpeed = _speedRange.y;

            var velocity = _particles.velocityOverLifetime;
            velocity.enabled = true;
            // Velocity is given in local space, so the flight direction turns with the object's
            // rotation.
            velocity.space = ParticleSystemSimulationSpace.Local;
            // Each axis is a random value between two constants. With the default direction (about
            // -0.974, -0.117, 0.195), jitter 0.25 and speeds 35 to 70, x falls between about -42.8
            // and -50.7, y between -7.6 and -5.6, and z between 3.8 and 19.8.
            velocity.x = new ParticleSystem.MinMaxCurve(
                (baseDir.x - jitter) * minSpeed, (baseDir.x + jitter) * maxSpeed);
            velocity.y = new ParticleSystem.MinMaxCurve(
                (baseDir.y - jitter * 0.4f) * minSpeed, (baseDir.y + jitter * 0.15f) * maxSpeed);
            velocity.z = new ParticleSystem.MinMaxCurve(
                (baseDir.z - jitter * 0.35f) * minSpeed, (baseDir.z + jitter * 0.35f) * maxSpeed);

            var colorOverLifetime = _particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var starGradient = new Gradient();
            // Alpha fades in over the first 5% of life, holds until 70%, then fades to 0, so a
            // 2-second star takes 0.1 s to appear and 0.6 s to vanish. Meanwhile its tint shifts
            // from white to pale blue.
            starGradient.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(new Color(0.75f, 0.85f, 1f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.05f),
                    new GradientAlphaKey(1f, 0.7f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = starGradient;

            var sizeOverLifetime = _particles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size eases from full at birth down to a quarter at death.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0.25f));

            var trails = _particles.trails;
            trails.enabled = true;
            // Every particle gets its own trail, kept in world positions and removed together with
            // its particle.
            trails.mode = ParticleSystemTrailMode.PerParticle;
            trails.ratio = 1f;
            trails.lifetime = _trailLifetime;
            trails.minVertexDistance = 0.35f;
            trails.worldSpace = true;
            trails.dieWithParticles = true;
            trails.sizeAffectsWidth = true;
            trails.inheritParticleColor = true;
            // Trail width runs linearly from the trail width at the head to 0 at the tail, further
            // scaled by particle size.
            trails.widthOverTrail = new ParticleSystem.MinMaxCurve(
                1f, AnimationCurve.Linear(0f, _trailWidth, 1f, 0f));
            // Because inheritParticleColor is on, this gradient is combined with the particle
            // color and fades from 95% alpha to 0 over the trail's life.
            trails.colorOverLifetime = new ParticleSystem.MinMaxGradient(
                new Gradient
                {
                    colorKeys = new[]
                    {
                        new GradientColorKey(Color.white, 0f),
                        new GradientColorKey(new Color(0.55f, 0.7f, 1f), 1f)
                    },
                    alphaKeys = new[]
                    {
                        new GradientAlphaKey(0.95f, 0f),
                        new GradientAlphaKey(0f, 1f)
                    }
                });
            trails.ribbonCount = 1;

            var renderer = _particles.GetComponent<ParticleSystemRenderer>();
            // Each star is drawn as a streak along its velocity, and camera motion adds no
            // stretch.
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.cameraVelocityScale = 0f;
            renderer.velocityScale = _stretchVelocityScale;
            renderer.lengthScale = _stretchLengthScale;
            renderer.alignment = ParticleSystemRenderSpace.View;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.allowRoll = false;
        }

        /// <summary>
        /// A material already on the renderer is kept; otherwise an additive one is created. The
        /// trail reuses the head material whenever one exists.
        /// </summary>
        private void EnsureMaterials()
        {
            var renderer = _particles.GetComponent<ParticleSystemRenderer>();

            Material main = renderer.sharedMaterial;
            if (main == null)
            {
                main = CreateAdditiveParticleMaterial("NightShootingStar_Head");
                renderer.sharedMaterial = main;
            }

            if (renderer.trailMaterial == null)
                renderer.trailMaterial = main != null ? main : CreateAdditiveParticleMaterial("NightShootingStar_Trail");
        }

        private static Material CreateAdditiveParticleMaterial(string name)
        {
            // Shaders are tried from the Universal Render Pipeline particle shader down to the
            // built-in ones. If none is found, null is returned and the renderer is left without a
            // material.
            Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null)
                shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null)
                shader = Shader.Find("Sprites/Default");
            if (shader == null)
                return null;

            // Each property is set only if the found shader has it, so one routine serves every
            // fallback shader.
            var mat = new Material(shader) { name = name };
            if (mat.HasProperty("_Surface"))
                mat.SetFloat("_Surface", 1f);
            // The pipeline's blend modes: 0 alpha, 1 premultiply, 2 additive, 3 multiply.
            if (mat.HasProperty("_Blend"))
                mat.SetFloat("_Blend", 2f);
            if (mat.HasProperty("_ColorMode"))
                mat.SetFloat("_ColorMode", 1f);
            if (mat.HasProperty("_BaseColor"))
                mat.SetColor("_BaseColor", Color.white);
            if (mat.HasProperty("_Color"))
                mat.SetColor("_Color", Color.white);

            // With source alpha and destination one as blend factors, the built-in particle shader
            // adds the star's light onto whatever is behind it.
            if (shader.name.Contains("Particles/Standard Unlit"))
            {
                mat.SetFloat("_Mode", 4f);
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
            }

            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            return mat;
        }
    }
}
