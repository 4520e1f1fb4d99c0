/*
 * Runs a rainstorm: a world-space rain particle system whose emission follows an activity level
 * eased toward a WeatherEventRunner's target, plus lightning flashes and delayed thunder while
 * that activity is above zero. Each LateUpdate ticks the runner, eases the activity and sets the
 * rain rate. It then either clears the rain and restores the lighting, or advances the lightning
 * and thunder timers. A flash stores the ambient color and the sun's color and intensity,
 * overrides them while it lasts, and restores them when its timer runs out or the storm fades; the
 * stored flag keeps store and restore paired. Awake configures the rain, and Start fills in
 * missing references, binds the runner and schedules the first strike.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    // Грозовая погода: стена дождя из ParticleSystem + редкие вспышки.
    // Шанс, длительность, окно суток — в инспекторе (WeatherEventSchedule).
    // Свет DayNightModule пересчитывает каждый кадр, поэтому вспышка пишется в LateUpdate после модуля.
    [DisallowMultipleComponent]
    public sealed class StormWeather : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private DayNightModule _dayNight;
        /// <summary>
        /// If this is left empty, Start takes the first directional light found; without one, only
        /// the ambient light flashes.
        /// </summary>
        [SerializeField] private Light _sunLight;
        /// <summary>
        /// Falls back in Awake to an AudioSource on the same object; with none, thunder is silent.
        /// </summary>
        [SerializeField] private AudioSource _thunderSource;
        [SerializeField] private AudioClip[] _thunderClips;

        /// <summary>
        /// By default the storm may run in the evening and at night, with a 45% start chance, for
        /// 25 to 55 seconds.
        /// </summary>
        [Header("Event Schedule")]
        [SerializeField] private WeatherEventSchedule _schedule = new()
        {
            evening = true,
            night = true,
            startChance = 0.45f,
            durationSeconds = new Vector2(25f, 55f),
            stopOutsideAllowedPhases = true
        };

        [Header("Rain volume (local)")]
        [SerializeField] private Vector3 _rainSize = new Vector3(80f, 40f, 80f);
        /// <summary>
        /// Drops per second at full activity.
        /// </summary>
        [SerializeField] private float _rainRate = 1200f;
        [SerializeField] private Vector2 _dropSpeed = new Vector2(18f, 28f);
        [SerializeField] private Vector2 _dropSize = new Vector2(0.04f, 0.12f);
        /// <summary>
        /// Only the direction of this vector is used: it is normalized, and drop speed comes from
        /// the range above.
        /// </summary>
        [SerializeField] private Vector3 _wind = new Vector3(2.5f, -1f, 0.5f);
        [SerializeField] private Color _rainColor = new Color(0.75f, 0.82f, 0.95f, 0.55f);

        [Header("Lightning")]
        [SerializeField] private Vector2 _lightningInterval = new Vector2(4f, 12f);
        [SerializeField] private float _flashIntensity = 4.5f;
        [SerializeField] private float _flashAmbientBoost = 0.55f;
        [SerializeField] private Color _flashColor = new Color(0.85f, 0.9f, 1f, 1f);
        [SerializeField] private Vector2 _flashDuration = new Vector2(0.05f, 0.12f);
        /// <summary>
        /// Only a first flash can roll a follow-up, so a second flash never leads to a third.
        /// </summary>
        [SerializeField] private float _doubleFlashChance = 0.45f;
        /// <summary>
        /// Seconds from the start of a first flash to its thunder, picked per strike.
        /// </summary>
        [SerializeField] private Vector2 _thunderDelay = new Vector2(0.4f, 2.2f);

        private ParticleSystem _rain;
        private WeatherEventRunner _runner;
        private float _activity;
        private float _nextLightningTime;
        private float _flashTimer;
        /// <summary>
        /// A value of -1 marks these timers as idle; positive values count down.
        /// </summary>
        private float _secondFlashTimer = -1f;
        private float _thunderTimer = -1f;
        /// <summary>
        /// These values are captured when a flash starts and are valid only while _flashStored is
        /// true.
        /// </summary>
        private Color _ambientBeforeFlash;
        private float _sunIntensityBeforeFlash;
        private Color _sunColorBeforeFlash;
        private bool _flashStored;
        private bool _ready;

        public void Bind(DayNightModule dayNight)
        {
            _dayNight = dayNight;
            EnsureRunner().Bind(_dayNight);
        }

        private WeatherEventRunner EnsureRunner()
        {
            if (_runner == null)
                _runner = new WeatherEventRunner(_schedule);
            return _runner;
        }

        private void Awake()
        {
            _rain = GetComponent<ParticleSystem>();
            if (_rain == null)
                _rain = gameObject.AddComponent<ParticleSystem>();
            if (_thunderSource == null)
                _thunderSource = GetComponent<AudioSource>();

            if (_schedule == null)
                _schedule = new WeatherEventSchedule();
            _schedule.Validate();
            EnsureRunner();

            ConfigureRain();
            EnsureRainMaterial();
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
            if (_sunLight == null)
                _sunLight = FindDirectionalLight();

            EnsureRunner().Bind(_dayNight);
            // The first strike comes 4 to 12 s after Start by default. The clock runs while the
            // storm is inactive, so an overdue strike fires on the first active frame.
            ScheduleNextLightning();
            _rain.Play(true);
        }

        private void LateUpdate()
        {
            if (!_ready || _rain == null)
                return;

            _runner?.Tick();
            float target = _runner != null ? _runner.TargetActivity : 0f;
            // At 1.5 per second, activity goes from 0 to 1 in about 0.67 s.
            _activity = Mathf.MoveTowards(_activity, target, Time.deltaTime * 1.5f);

            var emission = _rain.emission;
            // At full activity this gives 1200 drops per second; with lifetimes of 0.7 to 1.3 s,
            // about 840 to 1560 drops are alive, below the cap of 5000.
            emission.rateOverTime = _rainRate * _activity;

            // Below 0.01, drops are cleared and any flash ends so the lighting is not left
            // brightened. The thunder and strike timers are not advanced meanwhile.
            if (_activity <= 0.01f)
            {
                if (_rain.particleCount > 0)
                    _rain.Clear(true);
                EndFlashImmediate();
                return;
            }

            UpdateLightning();
            UpdateThunder();
        }

        /// <summary>
        /// Works in three stages checked in priority order: a running flash, then a pending second
        /// flash, then the wait for the next strike. The gap before a second flash is counted only
        /// after the first flash ends.
        /// </summary>
        private void UpdateLightning()
        {
            if (_flashTimer > 0f)
            {
                _flashTimer -= Time.deltaTime;
                // The full flash is reapplied from the stored values on every frame the timer
                // runs.
                ApplyFlash(1f);
                if (_flashTimer <= 0f)
                    RestoreLighting();
                return;
            }

            if (_secondFlashTimer > 0f)
            {
                _secondFlashTimer -= Time.deltaTime;
                if (_secondFlashTimer <= 0f)
                    BeginFlash(isSecond: true);
                return;
            }

            if (Time.time < _nextLightningTime)
                return;

            BeginFlash(isSecond: false);
            // The next strike is timed from the start of this first flash. If it comes due while
            // flashes still run, it fires once they finish.
            ScheduleNextLightning();
        }

        private void BeginFlash(bool isSecond)
        {
            // Storing comes before applying, because ApplyFlash builds on the stored values.
            StoreLighting();
            _flashTimer = Random.Range(_flashDuration.x, _flashDuration.y);
            ApplyFlash(1f);

            // The second flash starts 0.05 to 0.18 s after the first one ends.
            if (!isSecond && Random.value < _doubleFlashChance)
                _secondFlashTimer = Random.Range(0.05f, 0.18f);
            else
                _secondFlashTimer = -1f;

            // Only first flashes schedule thunder, so a double flash gives one thunder.
            if (!isSecond)
                _thunderTimer = Random.Range(_thunderDelay.x, _thunderDelay.y);
        }

        private void UpdateThunder()
        {
            // A negative value means no thunder is pending.
            if (_thunderTimer < 0f)
                return;

            _thunderTimer -= Time.deltaTime;
            if (_thunderTimer > 0f)
                return;

            _thunderTimer = -1f;
            PlayThunder();
        }

        private void PlayThunder()
        {
            if (_thunderSource == null || _thunderClips == null || _thunderClips.Length == 0)
                return;

            // The integer Random.Range excludes its upper bound, so any index can be picked.
            AudioClip clip = _thunderClips[Random.Range(0, _thunderClips.Length)];
            if (clip == null)
                return;

            // The pitch stays set on the source until the next thunder changes it.
            _thunderSource.pitch = Random.Range(0.9f, 1.05f);
            _thunderSource.PlayOneShot(clip, Random.Range(0.55f, 1f));
        }

        private void ScheduleNextLightning()
        {
            _nextLightningTime = Time.time + Random.Range(_lightningInterval.x, _lightningInterval.y);
        }

        private void StoreLighting()
        {
            // If values are already held, they are kept, so a flash never captures light that
            // another flash brightened.
            if (_flashStored)
                return;

            _ambientBeforeFlash = RenderSettings.ambientLight;
            if (_sunLight != null)
            {
                _sunIntensityBeforeFlash = _sunLight.intensity;
                _sunColorBeforeFlash = _sunLight.color;
            }
            _flashStored = true;
        }

        private void ApplyFlash(float strength)
        {
            strength = Mathf.Clamp01(strength);
            // At full strength, ambient becomes the stored color plus 0.55 of the flash color, the
            // sun's color moves 85% of the way to the flash color, and a stored intensity of 1
            // becomes 5.5.
            RenderSettings.ambientLight = Color.Lerp(
                _ambientBeforeFlash,
                _ambientBeforeFlash + _flashColor * _flashAmbientBoost,
                strength);

            if (_sunLight == null)
                return;

            _sunLight.color = Color.Lerp(_sunColorBeforeFlash, _flashColor, strength * 0.85f);
            _sunLight.intensity = Mathf.Lerp(_sunIntensityBeforeFlash, _sunIntensityBeforeFlash + _flashIntensity, strength);
        }

        private void RestoreLighting()
        {
            if (!_flashStored)
                return;

            // Restores the values captured at the start of the flash and clears the flag so the
            // next flash captures afresh.
            RenderSettings.ambientLight = _ambientBeforeFlash;
            if (_sunLight != null)
            {
                _sunLight.intensity = _sunIntensityBeforeFlash;
                _sunLight.color = _sunColorBeforeFlash;
            }
            _flashStored = false;
        }

        /// <summary>
        /// Drops any running or pending flash; a pending thunder is left as it is.
        /// </summary>
        private void EndFlashImmediate()
        {
            _flashTimer = 0f;
            _secondFlashTimer = -1f;
            RestoreLighting();
        }

        private void ConfigureRain()
        {
            var main = _rain.main;
            main.playOnAwake = false;
            main.loop = true;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            // Caps live drops at 5000.
            main.maxParticles = 5000;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1.3f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(_dropSize.x, _dropSize.y);
            main.startColor = _rainColor;
            main.gravityModifier = 0f;
            main.cullingMode = ParticleSystemCullingMode.Automatic;

            var emission = _rain.emission;
            emission.enabled = true;
            emission.rateOverTime = 0f;

            var shape = _rain.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = _rainSize;
            shape.position = Vector3.zero;
            shape.rotation = Vector3.zero;

            // With the default wind (2.5, -1, 0.5), the normalized direction is about (0.913,
            // -0.365, 0.183); for speeds of 18 to 28 that gives x from 16.4 to 25.6, y from -6.6
            // to -10.2 and z from 3.3 to 5.1.
            Vector3 windDir = _wind.sqrMagnitude > 0.001f ? _wind.normalized : new Vector3(0.15f, -1f, 0f);
            float minSpeed = _dropSpeed.x;
            float maxSpeed = _dropSpeed.y;
            var velocity = _rain.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.Local;
            velocity.x = new ParticleSystem.MinMaxCurve(windDir.x * minSpeed, windDir.x * maxSpeed);
            velocity.y = new ParticleSystem.MinMaxCurve(windDir.y * minSpeed, windDir.y * maxSpeed);
            velocity.z = new ParticleSystem.MinMaxCurve(windDir.z * minSpeed, windDir.z * maxSpeed);

            var colorOverLifetime = _rain.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var fade = new Gradient();
            // Drops fade in over the first 8% of life and fade out after 85%, so they do not pop
            // in or out at the edges of the box.
            fade.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.08f),
                    new GradientAlphaKey(1f, 0.85f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = fade;

            var renderer = _rain.GetComponent<ParticleSystemRenderer>();
            // Each drop is drawn as a streak along its velocity, lengthened by speed times 0.08
            // plus a fixed 3.5.
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.08f;
            renderer.lengthScale = 3.5f;
            renderer.cameraVelocityScale = 0f;
            renderer.alignment = ParticleSystemRenderSpace.View;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        private void EnsureRainMaterial()
        {
            var renderer = _rain.GetComponent<ParticleSystemRenderer>();
            // A material assigned in the inspector is kept as it is.
            if (renderer.sharedMaterial != null)
                return;

            Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null)
                shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null)
                shader = Shader.Find("Sprites/Default");
            if (shader == null)
                return;

            var mat = new Material(shader) { name = "StormRain_Runtime" };
            if (mat.HasProperty("_Surface"))
                mat.SetFloat("_Surface", 1f);
            // The rain uses blend mode 0, alpha blending, unlike the additive star material.
            if (mat.HasProperty("_Blend"))
                mat.SetFloat("_Blend", 0f);
            if (mat.HasProperty("_BaseColor"))
                mat.SetColor("_BaseColor", Color.white);
            if (mat.HasProperty("_Color"))
                mat.SetColor("_Color", Color.white);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            renderer.sharedMaterial = mat;
        }

        /// <summary>
        /// Returns the first directional light in an unsorted search, or null if the scene has
        /// none.
        /// </summary>
        private static Light FindDirectionalLight()
        {
            var lights = FindObjectsByType<Light>(FindObjectsSortMode.None);
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null && lights[i].type == LightType.Directional)
                    return lights[i];
            }
            return null;
        }
    }
}
