/*
 * Drives scene lighting, fog, skybox, URP post-processing and emissive materials through four day
 * phases, each frame blending the current phase's atmosphere preset toward the next one by how far
 * the current phase has progressed. Awake finds missing scene references, copies the skybox and
 * renderer materials, and binds the starfield and storm helpers. Start then picks the first phase,
 * from the world clock or from config, and sets _initialized; Update does nothing before that.
 * Every phase change goes through one private SetPhase, which resets the timer, switches lights
 * and emission, and fires the inspector events and then PhaseChanged. In clock-synced mode the
 * local timer never advances, so PhaseNormalized stays at 0 for any positive duration, and the
 * atmosphere holds the current preset instead of blending.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Модуль дня и ночи: 4 фазы.
    /// Последовательность: Утро → День → Вечер → Ночь → Утро… (при синхронизации — по WorldClock).
    /// </summary>
    /// <remarks>
    /// Если задан <see cref="DayNightSettings"/>, ассет перекрывает локальные настройки.
    /// </remarks>
    [DisallowMultipleComponent]
    public sealed class DayNightModule : MonoBehaviour
    {
        /// <summary>
        /// Shader property IDs are cached once, so the per-frame HasProperty and SetColor calls
        /// skip string lookups.
        /// </summary>
        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
        private static readonly int SkyTintId = Shader.PropertyToID("_SkyTint");
        private static readonly int GroundColorId = Shader.PropertyToID("_GroundColor");
        private static readonly int ExposureId = Shader.PropertyToID("_Exposure");

        /// <summary>
        /// Raised after the inspector UnityEvents on every accepted phase change, including the
        /// forced first one from Start.
        /// </summary>
        public event Action<DayPhase> PhaseChanged;

        [SerializeField] private DayNightConfig _localConfig = new DayNightConfig();

        [Header("Config")]
        [Tooltip("Если задан — берём настройки из ассета. Иначе — Local Config.")]
        [SerializeField] private DayNightSettings _sharedSettings;

        [Header("Scene References")]
        [SerializeField] private Light _directionalLight;
        [Tooltip("Global Volume со своим Profile (например CozyDiorama). Драйвится по фазам.")]
        [SerializeField] private Volume _volume;
        /// <summary>
        /// Switched on at Evening and off at Morning when controlLightsAndEmission is set; Day and
        /// Night leave them as they are.
        /// </summary>
        [SerializeField] private Light[] _artificialLights;
        /// <summary>
        /// Awake copies each renderer's materials and sets their emission to black, which stays
        /// until the first Evening trigger.
        /// </summary>
        [SerializeField] private Renderer[] _emissiveRenderers;
        [SerializeField] private NightStarfield _nightStarfield;
        [SerializeField] private StormWeather _stormWeather;
        [SerializeField] private WorldClock _worldClock;
        [Header("Night Stars")]
        [SerializeField] private bool _enableNightStars = true;
        [Header("Storm")]
        [SerializeField] private bool _enableStorm = true;
        [Header("World Clock Sync")]
        [Tooltip("Если задан WorldClock — фазы суток берутся из игровых часов, а не из локальных таймеров.")]
        [SerializeField] private bool _syncPhaseFromWorldClock = true;

        [Header("Phase Events")]
        [SerializeField] private UnityEvent _onMorning;
        [SerializeField] private UnityEvent _onDay;
        [SerializeField] private UnityEvent _onEvening;
        [SerializeField] private UnityEvent _onNight;

        public DayPhase CurrentPhase { get; private set; }
        public float PhaseElapsed => _phaseElapsed;
        public float PhaseDuration => ActiveConfig.GetDuration(CurrentPhase);
        /// <summary>
        /// Fraction of the current phase that has elapsed, from 0 to 1. Example: 30s into a 120s
        /// phase gives 0.25. A zero or negative duration reports 1, so the next phase's preset
        /// shows in full.
        /// </summary>
        public float PhaseNormalized => PhaseDuration > 0f ? Mathf.Clamp01(_phaseElapsed / PhaseDuration) : 1f;

        private float _phaseElapsed;
        private bool _initialized;
        private Material _skyboxInstance;
        /// <summary>
        /// Unscaled time before which DynamicGI.UpdateEnvironment is not called again.
        /// </summary>
        private float _nextGiUpdateTime;
        /// <summary>
        /// Emission colour per renderer, taken from its shared material in Awake and indexed like
        /// _emissiveRenderers.
        /// </summary>
        private Color[] _cachedEmissionColors;
        /// <summary>
        /// The copies returned by renderer.materials, indexed like _emissiveRenderers; the entry is
        /// null where the renderer slot was null.
        /// </summary>
        private Material[][] _materialInstances;

        private ColorAdjustments _colorAdjustments;
        private WhiteBalance _whiteBalance;
        private Bloom _bloom;
        private Vignette _vignette;
        /// <summary>
        /// True when the profile holds at least one of the four overrides; otherwise
        /// ApplyVolumePost returns at once.
        /// </summary>
        private bool _volumeReady;

        /// <summary>
        /// Read on every access rather than cached, so assigning or clearing the shared asset at
        /// runtime takes effect on the next call.
        /// </summary>
        public DayNightConfig ActiveConfig => _sharedSettings != null ? _sharedSettings.Config : _localConfig;

        private void Awake()
        {
            if (_directionalLight == null)
            {
                _directionalLight = FindDirectionalLight();
            }

            PrepareVolume();
            PrepareEmissionMaterials();
            // driveSkybox is checked only here, so turning it on after Awake has no effect: no
            // skybox copy exists to write to.
            PrepareSkybox();
            PrepareNightStars();
            PrepareStorm();
        }

        private void PrepareNightStars()
        {
            if (!_enableNightStars)
            {
                return;
            }

            if (_nightStarfield == null)
            {
                _nightStarfield = FindFirstObjectByType<NightStarfield>();
            }

            if (_nightStarfield != null)
            {
                _nightStarfield.Bind(this);
            }
        }

        private void PrepareStorm()
        {
            if (!_enableStorm)
            {
                return;
            }

            if (_stormWeather == null)
            {
                _stormWeather = FindFirstObjectByType<StormWeather>();
            }

            if (_stormWeather != null)
            {
                _stormWeather.Bind(this);
            }
        }

        private void Start()
        {
            if (_syncPhaseFromWorldClock)
            {
                if (_worldClock == null) _worldClock = WorldClock.Resolve();
                if (_worldClock != null)
                {
                    // force: true makes the triggers and events fire even when the clock's phase
                    // equals the default value of CurrentPhase.
                    SetPhase(_worldClock.PhaseFromClock, force: true);
                    _worldClock.PhaseHintChanged += OnWorldPhaseHint;
                    // Set only after the first phase is chosen, so Update applies no atmosphere
                    // until a real phase exists.
                    _initialized = true;
                    // Applied here as well, so the scene shows the phase's look before the first
                    // Update runs.
                    UpdateAtmosphere(ActiveConfig);
                    return;
                }
            }

            // Fallback when syncing is off or no clock could be resolved.
            SetPhase(ActiveConfig.startPhase, force: true);
            _initialized = true;
            UpdateAtmosphere(ActiveConfig);
        }

        private void OnDestroy()
        {
            if (_worldClock != null)
            {
                // Unsubscribing stops the clock from calling into a destroyed module.
                _worldClock.PhaseHintChanged -= OnWorldPhaseHint;
            }

            if (_skyboxInstance != null)
            {
                // Only the copy made in PrepareSkybox is destroyed; the material it was cloned
                // from is left alone.
                Destroy(_skyboxInstance);
            }

            if (_materialInstances != null)
            {
                // The per-renderer copies made by renderer.materials are this module's to destroy.
                foreach (var materials in _materialInstances)
                {
                    if (materials == null)
                    {
                        continue;
                    }

                    foreach (var material in materials)
                    {
                        if (material != null)
                        {
                            Destroy(material);
                        }
                    }
                }
            }
        }

        private void OnWorldPhaseHint(DayPhase phase)
        {
            // Goes through the non-forced overload, so a repeated hint for the current phase is
            // ignored.
            SetPhase(phase);
        }

        private void Update()
        {
            var config = ActiveConfig;
            if (!_initialized)
            {
                return;
            }

            // The atmosphere updates every frame in both modes; only the timer below is skipped
            // when synced to the clock.
            UpdateAtmosphere(config);

            if (_syncPhaseFromWorldClock && _worldClock != null)
            {
                return;
            }

            if (!config.autoAdvance)
            {
                return;
            }

            // Uses scaled time, so setting timeScale to 0 freezes phase progress.
            _phaseElapsed += Time.deltaTime;
            // Example: with a 60s Day, the frame on which elapsed reaches 60 moves to Evening. Any
            // time past 60 is dropped, because SetPhase resets elapsed to 0.
            if (_phaseElapsed < config.GetDuration(CurrentPhase))
            {
                return;
            }

            SetPhase(GetNextPhase(CurrentPhase));
        }

        public void SetPhase(DayPhase phase)
        {
            SetPhase(phase, force: false);
        }

        /// <summary>
        /// In clock-synced mode, a later PhaseHintChanged with a different phase replaces the phase
        /// set here.
        /// </summary>
        public void SkipToNextPhase()
        {
            SetPhase(GetNextPhase(CurrentPhase));
        }

        private void SetPhase(DayPhase phase, bool force)
        {
            // Before initialization every call passes, so nothing is deduplicated until Start has
            // run.
            if (!force && _initialized && phase == CurrentPhase)
            {
                return;
            }

            CurrentPhase = phase;
            _phaseElapsed = 0f;
            // Triggers run before the events, so listeners see lights and emission already
            // switched.
            ApplyPhaseTriggers(phase);
            InvokePhaseEvents(phase);
            PhaseChanged?.Invoke(phase);
        }

        private void ApplyPhaseTriggers(DayPhase phase)
        {
            if (!ActiveConfig.controlLightsAndEmission)
            {
                return;
            }

            // Only Morning and Evening switch anything; Day and Night keep whatever state came
            // before. Starting at Night therefore leaves the lights as placed in the scene and the
            // emission black, as Awake set it.
            switch (phase)
            {
                case DayPhase.Morning:
                    SetArtificialLightsEnabled(false);
                    SetEmissionEnabled(false);
                    break;
                case DayPhase.Evening:
                    SetArtificialLightsEnabled(true);
                    SetEmissionEnabled(true);
                    break;
            }
        }

        private void InvokePhaseEvents(DayPhase phase)
        {
            switch (phase)
            {
                case DayPhase.Morning:
                    _onMorning?.Invoke();
                    break;
                case DayPhase.Day:
                    _onDay?.Invoke();
                    break;
                case DayPhase.Evening:
                    _onEvening?.Invoke();
                    break;
                case DayPhase.Night:
                    _onNight?.Invoke();
                    break;
            }
        }

        private void UpdateAtmosphere(DayNightConfig config)
        {
            var current = config.GetPreset(CurrentPhase);
            var next = config.GetPreset(GetNextPhase(CurrentPhase));
            // Blends toward the next phase by PhaseNormalized, so the end of one phase matches the
            // start of the next. Example: halfway through Evening gives an even mix of the Evening
            // and Night presets.
            var blended = AtmospherePresets.Lerp(current, next, PhaseNormalized);
            ApplyAtmosphere(blended, config);
        }

        private void ApplyAtmosphere(AtmospherePreset preset, DayNightConfig config)
        {
            if (_directionalLight != null)
            {
                _directionalLight.color = preset.sunColor;
                _directionalLight.intensity = preset.sunIntensity;
                _directionalLight.transform.rotation = Quaternion.Euler(preset.sunEulerAngles);
            }

            // Ambient mode is forced to a flat colour every frame, overriding any gradient or
            // skybox ambient setting in the scene.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = preset.ambientColor;

            // When driveFog is off, the fog settings are left as they are rather than turned off.
            if (config.driveFog)
            {
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = preset.fogColor;
                RenderSettings.fogDensity = preset.fogDensity;
            }

            if (config.driveSkybox && _skyboxInstance != null)
            {
                if (_skyboxInstance.HasProperty(SkyTintId))
                {
                    _skyboxInstance.SetColor(SkyTintId, preset.skyTint);
                }

                if (_skyboxInstance.HasProperty(GroundColorId))
                {
                    _skyboxInstance.SetColor(GroundColorId, preset.groundColor);
                }

                if (_skyboxInstance.HasProperty(ExposureId))
                {
                    _skyboxInstance.SetFloat(ExposureId, preset.skyExposure);
                }

                // The environment GI refresh runs at most once every 0.25s of unscaled time,
                // whatever the frame rate.
                if (Time.unscaledTime >= _nextGiUpdateTime)
                {
                    DynamicGI.UpdateEnvironment();
                    _nextGiUpdateTime = Time.unscaledTime + 0.25f;
                }
            }

            if (config.driveVolumePost)
            {
                ApplyVolumePost(preset);
            }
        }

        private void ApplyVolumePost(AtmospherePreset preset)
        {
            if (!_volumeReady)
            {
                return;
            }

            if (_colorAdjustments != null)
            {
                // Override sets both the value and the override state, so these settings apply
                // even if they were left unchecked in the profile.
                _colorAdjustments.postExposure.Override(preset.postExposure);
                _colorAdjustments.contrast.Override(preset.contrast);
                _colorAdjustments.saturation.Override(preset.saturation);
                _colorAdjustments.colorFilter.Override(preset.colorFilter);
            }

            if (_whiteBalance != null)
            {
                _whiteBalance.temperature.Override(preset.whiteBalanceTemperature);
                _whiteBalance.tint.Override(preset.whiteBalanceTint);
            }

            if (_bloom != null)
            {
                _bloom.intensity.Override(preset.bloomIntensity);
                _bloom.threshold.Override(preset.bloomThreshold);
            }

            if (_vignette != null)
            {
                _vignette.intensity.Override(preset.vignetteIntensity);
            }
        }

        private void PrepareVolume()
        {
            // Cleared first, so a profile with none of the overrides leaves every field null and
            // the volume not ready.
            _volumeReady = false;
            _colorAdjustments = null;
            _whiteBalance = null;
            _bloom = null;
            _vignette = null;

            if (_volume == null)
            {
                // Falls back to the first Volume found in the scene, which need not be the global
                // one.
                _volume = FindFirstObjectByType<Volume>();
            }

            if (_volume == null || _volume.profile == null)
            {
                return;
            }

            var profile = _volume.profile;
            // Each TryGet leaves its field null when the profile lacks that override.
            profile.TryGet(out _colorAdjustments);
            profile.TryGet(out _whiteBalance);
            profile.TryGet(out _bloom);
            profile.TryGet(out _vignette);

            _volumeReady =
                _colorAdjustments != null
                || _whiteBalance != null
                || _bloom != null
                || _vignette != null;
        }

        private void SetArtificialLightsEnabled(bool enabled)
        {
            if (_artificialLights == null)
            {
                return;
            }

            for (var i = 0; i < _artificialLights.Length; i++)
            {
                if (_artificialLights[i] != null)
                {
                    _artificialLights[i].enabled = enabled;
                }
            }
        }

        private void SetEmissionEnabled(bool enabled)
        {
            if (_materialInstances == null)
            {
                return;
            }

            var config = ActiveConfig;

            for (var r = 0; r < _materialInstances.Length; r++)
            {
                var materials = _materialInstances[r];
                if (materials == null)
                {
                    continue;
                }

                // One colour is chosen per renderer, so all of its materials get the same
                // emission.
                var targetColor = enabled ? ResolveEmissionColor(r, config) : Color.black;

                for (var m = 0; m < materials.Length; m++)
                {
                    var material = materials[m];
                    // Materials without _EmissionColor are skipped; their GI flags are left
                    // unchanged too.
                    if (material == null || !material.HasProperty(EmissionColorId))
                    {
                        continue;
                    }

                    material.SetColor(EmissionColorId, targetColor);
                    // The GI flag follows the colour, so realtime GI counts the material as
                    // emissive only while it is lit.
                    material.globalIlluminationFlags = enabled
                        ? MaterialGlobalIlluminationFlags.RealtimeEmissive
                        : MaterialGlobalIlluminationFlags.EmissiveIsBlack;
                }
            }
        }

        private void PrepareEmissionMaterials()
        {
            if (_emissiveRenderers == null || _emissiveRenderers.Length == 0)
            {
                _cachedEmissionColors = null;
                _materialInstances = null;
                return;
            }

            var config = ActiveConfig;
            _cachedEmissionColors = new Color[_emissiveRenderers.Length];
            _materialInstances = new Material[_emissiveRenderers.Length][];

            for (var r = 0; r < _emissiveRenderers.Length; r++)
            {
                var renderer = _emissiveRenderers[r];
                if (renderer == null)
                {
                    // A null renderer still gets a cached colour, so the indices stay aligned with
                    // _materialInstances.
                    _cachedEmissionColors[r] = config.emissionColor;
                    _materialInstances[r] = null;
                    continue;
                }

                // renderer.materials returns copies for this renderer, so later writes do not
                // reach the shared asset or other renderers that use it.
                var materials = renderer.materials;
                _materialInstances[r] = materials;

                var cached = config.emissionColor;
                // Only the first shared material's colour is read, and it stands for every
                // material on the renderer. Anything with a highest component of 0.001 or less
                // counts as unset and falls back to config.emissionColor.
                if (renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty(EmissionColorId))
                {
                    var authored = renderer.sharedMaterial.GetColor(EmissionColorId);
                    if (authored.maxColorComponent > 0.001f)
                    {
                        cached = authored;
                    }
                }

                _cachedEmissionColors[r] = cached;

                for (var m = 0; m < materials.Length; m++)
                {
                    var material = materials[m];
                    if (material == null)
                    {
                        continue;
                    }

                    // The keyword is turned on once here, so later colour writes show without
                    // toggling keywords. Colour and GI flag start at black.
                    material.EnableKeyword("_EMISSION");
                    material.SetColor(EmissionColorId, Color.black);
                    material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
                }
            }
        }

        private Color ResolveEmissionColor(int rendererIndex, DayNightConfig config)
        {
            // The per-renderer colour wins only if config allows it, the index is in range and the
            // colour is not near black; otherwise the config colour is used.
            if (config.useMaterialEmissionColor
                && _cachedEmissionColors != null
                && rendererIndex >= 0
                && rendererIndex < _cachedEmissionColors.Length
                && _cachedEmissionColors[rendererIndex].maxColorComponent > 0.001f)
            {
                return _cachedEmissionColors[rendererIndex];
            }

            return config.emissionColor;
        }

        private void PrepareSkybox()
        {
            if (!ActiveConfig.driveSkybox)
            {
                return;
            }

            var skybox = RenderSettings.skybox;
            if (skybox == null)
            {
                return;
            }

            // Writing tint and exposure to this copy leaves the project's skybox material
            // unchanged.
            _skyboxInstance = new Material(skybox);
            RenderSettings.skybox = _skyboxInstance;
        }

        private static DayPhase GetNextPhase(DayPhase phase)
        {
            switch (phase)
            {
                case DayPhase.Morning:
                    return DayPhase.Day;
                case DayPhase.Day:
                    return DayPhase.Evening;
                case DayPhase.Evening:
                    return DayPhase.Night;
                case DayPhase.Night:
                    return DayPhase.Morning;
                // Any other value restarts the cycle at Morning.
                default:
                    return DayPhase.Morning;
            }
        }

        private static Light FindDirectionalLight()
        {
            // The results are unsorted, so with several directional lights, which one is returned
            // is not defined.
            var lights = FindObjectsByType<Light>(FindObjectsSortMode.None);
            for (var i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null && lights[i].type == LightType.Directional)
                {
                    return lights[i];
                }
            }

            return null;
        }

        private void OnGUI()
        {
            if (!ActiveConfig.showPhaseDebug)
            {
                return;
            }

            GUI.Label(
                new Rect(12f, 12f, 480f, 40f),
                string.Format(
                    "Фаза: {0}  ({1:0%} / {2:0.0}s)",
                    CurrentPhase,
                    PhaseNormalized,
                    PhaseDuration
                )
            );
        }

        private void OnValidate()
        {
            // Only the local config is checked here; the shared asset checks its own config in its
            // own OnValidate.
            _localConfig?.Validate();
        }
    }

    /// <summary>
    /// Общая конфигурация дня и ночи.
    /// </summary>
    [CreateAssetMenu(
        fileName = "DayNightSettings",
        menuName = "RAID/Ralvelia/Day Night Settings",
        order = 10
    )]
    public sealed class DayNightSettings : ScriptableObject
    {
        /// <summary>
        /// Returned as is by Config, so DayNightModule reads and holds the same instance that the
        /// inspector edits.
        /// </summary>
        [SerializeField] private DayNightConfig _config = new DayNightConfig();

        public DayNightConfig Config => _config;

        private void OnValidate()
        {
            _config?.Validate();
        }
    }
}
