/*
 * Holds serialized day/night tuning: per-phase durations, switches for the environment systems to
 * drive, one atmosphere preset per phase, and lamp and emission settings. Callers get a phase's
 * duration and preset through the two lookups, which both fall back on an unknown phase. Validate
 * writes the lower limits back into the fields. AtmospherePresets supplies the four built-in looks
 * used as field defaults and blends any two presets field by field, so a transition between phases
 * can be sampled at any fraction.
 */
using System;
using UnityEngine;

namespace RAID.Ralvelia
{
    [Serializable]
    public class DayNightConfig
    {
        [Header("Timing")]
        public bool autoAdvance = true;
        public DayPhase startPhase;
        /// <summary>
        /// Per-phase lengths that GetDuration reads with a 0.1 floor, so zero or negative inspector
        /// values still give a positive length; the defaults add up to 140 for one full cycle.
        /// </summary>
        public float morningDuration = 25f;
        public float dayDuration = 50f;
        public float eveningDuration = 25f;
        public float nightDuration = 40f;
        public bool showPhaseDebug;

        [Header("Environment")]
        public bool driveFog = true;
        public bool driveSkybox = true;
        public bool driveVolumePost = true;

        [Header("Atmosphere Presets")]
        public AtmospherePreset morning = AtmospherePresets.Morning;
        public AtmospherePreset day = AtmospherePresets.Day;
        public AtmospherePreset evening = AtmospherePresets.Evening;
        public AtmospherePreset night = AtmospherePresets.Night;

        [Header("Artificial Lights / Emission")]
        [Tooltip("Утро: выключить лампы и emission. Вечер: включить.")]
        public bool controlLightsAndEmission = true;
        /// <summary>
        /// Components above 1 make this an HDR colour brighter than plain white; Validate only
        /// repairs its alpha.
        /// </summary>
        public Color emissionColor = new Color(2f, 1.4f, 0.4f, 1f);
        public bool useMaterialEmissionColor = true;

        /// <summary>
        /// Returns a phase's length, floored at 0.1 for the four known phases, without changing the
        /// stored field; any other enum value gets 1. For example a nightDuration of 0 typed in the
        /// inspector yields 0.1 here until Validate stores it.
        /// </summary>
        public float GetDuration(DayPhase phase)
        {
            return phase switch
            {
                DayPhase.Morning => Mathf.Max(0.1f, morningDuration),
                DayPhase.Day => Mathf.Max(0.1f, dayDuration),
                DayPhase.Evening => Mathf.Max(0.1f, eveningDuration),
                DayPhase.Night => Mathf.Max(0.1f, nightDuration),
                _ => 1f
            };
        }

        /// <summary>
        /// Maps a phase to its preset field; a value outside the four phases falls back to the day
        /// preset rather than failing.
        /// </summary>
        public AtmospherePreset GetPreset(DayPhase phase)
        {
            return phase switch
            {
                DayPhase.Morning => morning,
                DayPhase.Day => day,
                DayPhase.Evening => evening,
                DayPhase.Night => night,
                _ => day
            };
        }

        /// <summary>
        /// Applies the same 0.1 floor as GetDuration but stores it in the fields, and resets a zero
        /// or negative emission alpha to 1.
        /// </summary>
        public void Validate()
        {
            morningDuration = Mathf.Max(0.1f, morningDuration);
            dayDuration = Mathf.Max(0.1f, dayDuration);
            eveningDuration = Mathf.Max(0.1f, eveningDuration);
            nightDuration = Mathf.Max(0.1f, nightDuration);

            if (emissionColor.a <= 0f)
                emissionColor.a = 1f;
        }
    }

    public static class AtmospherePresets
    {
        /// <summary>
        /// Expression-bodied, so every access returns a newly built preset that callers may change
        /// freely.
        /// </summary>
        public static AtmospherePreset Morning => new AtmospherePreset
        {
            sunColor = new Color(1f, 0.78f, 0.55f),
            sunIntensity = 1.15f,
            sunEulerAngles = new Vector3(22f, -35f, 0f),
            ambientColor = new Color(0.58f, 0.50f, 0.45f),
            fogColor = new Color(0.82f, 0.70f, 0.58f),
            fogDensity = 0.008f,
            skyTint = new Color(0.72f, 0.58f, 0.48f),
            groundColor = new Color(0.38f, 0.32f, 0.26f),
            skyExposure = 1.1f,
            postExposure = 0.05f,
            contrast = -4f,
            saturation = 8f,
            colorFilter = new Color(1f, 0.97f, 0.92f),
            whiteBalanceTemperature = 14f,
            whiteBalanceTint = 3f,
            bloomIntensity = 0.32f,
            bloomThreshold = 0.8f,
            vignetteIntensity = 0.22f
        };

        public static AtmospherePreset Day => new AtmospherePreset
        {
            sunColor = new Color(1f, 0.98f, 0.94f),
            sunIntensity = 1.7f,
            sunEulerAngles = new Vector3(48f, -35f, 0f),
            ambientColor = new Color(0.62f, 0.66f, 0.70f),
            fogColor = new Color(0.72f, 0.80f, 0.86f),
            fogDensity = 0.0035f,
            skyTint = new Color(0.48f, 0.60f, 0.78f),
            groundColor = new Color(0.38f, 0.38f, 0.35f),
            skyExposure = 1.2f,
            postExposure = 0.10f,
            contrast = 0f,
            saturation = 6f,
            colorFilter = Color.white,
            whiteBalanceTemperature = 4f,
            whiteBalanceTint = 0f,
            bloomIntensity = 0.22f,
            bloomThreshold = 0.9f,
            vignetteIntensity = 0.18f
        };

        public static AtmospherePreset Evening => new AtmospherePreset
        {
            sunColor = new Color(1f, 0.52f, 0.28f),
            sunIntensity = 0.95f,
            sunEulerAngles = new Vector3(10f, -35f, 0f),
            ambientColor = new Color(0.50f, 0.34f, 0.32f),
            fogColor = new Color(0.75f, 0.42f, 0.30f),
            fogDensity = 0.010f,
            skyTint = new Color(0.88f, 0.42f, 0.30f),
            groundColor = new Color(0.28f, 0.18f, 0.16f),
            skyExposure = 0.9f,
            postExposure = -0.02f,
            contrast = -2f,
            saturation = 12f,
            colorFilter = new Color(1f, 0.94f, 0.88f),
            whiteBalanceTemperature = 26f,
            whiteBalanceTint = 6f,
            bloomIntensity = 0.42f,
            bloomThreshold = 0.7f,
            vignetteIntensity = 0.28f
        };

        /// <summary>
        /// An X angle of -12 tips the sun below the horizon, while intensity 0.42 and a raised post
        /// exposure keep the scene readable.
        /// </summary>
        public static AtmospherePreset Night => new AtmospherePreset
        {
            sunColor = new Color(0.45f, 0.55f, 0.85f),
            sunIntensity = 0.42f,
            sunEulerAngles = new Vector3(-12f, -35f, 0f),
            ambientColor = new Color(0.20f, 0.24f, 0.36f),
            fogColor = new Color(0.12f, 0.15f, 0.24f),
            fogDensity = 0.008f,
            skyTint = new Color(0.12f, 0.16f, 0.32f),
            groundColor = new Color(0.08f, 0.09f, 0.14f),
            skyExposure = 0.55f,
            postExposure = 0.28f,
            contrast = -8f,
            saturation = -4f,
            colorFilter = new Color(0.92f, 0.95f, 1f),
            whiteBalanceTemperature = -12f,
            whiteBalanceTint = 2f,
            bloomIntensity = 0.55f,
            bloomThreshold = 0.55f,
            vignetteIntensity = 0.30f
        };

        /// <summary>
        /// Blends every field of two presets at fraction t, clamped to 0..1 first, so t below 0
        /// gives a and above 1 gives b. Sun angles are lerped per component, not as rotations:
        /// evening (X 10) to night (X -12) at t 0.5 gives X -1, and X crosses 0 at t ≈ 0.45. Day to
        /// evening at t 0.5 gives sunIntensity (1.7 + 0.95) / 2 = 1.325.
        /// </summary>
        public static AtmospherePreset Lerp(AtmospherePreset a, AtmospherePreset b, float t)
        {
            t = Mathf.Clamp01(t);
            return new AtmospherePreset
            {
                sunColor = Color.Lerp(a.sunColor, b.sunColor, t),
                sunIntensity = Mathf.Lerp(a.sunIntensity, b.sunIntensity, t),
                sunEulerAngles = Vector3.Lerp(a.sunEulerAngles, b.sunEulerAngles, t),
                ambientColor = Color.Lerp(a.ambientColor, b.ambientColor, t),
                fogColor = Color.Lerp(a.fogColor, b.fogColor, t),
                fogDensity = Mathf.Lerp(a.fogDensity, b.fogDensity, t),
                skyTint = Color.Lerp(a.skyTint, b.skyTint, t),
                groundColor = Color.Lerp(a.groundColor, b.groundColor, t),
                skyExposure = Mathf.Lerp(a.skyExposure, b.skyExposure, t),
                postExposure = Mathf.Lerp(a.postExposure, b.postExposure, t),
                contrast = Mathf.Lerp(a.contrast, b.contrast, t),
                saturation = Mathf.Lerp(a.saturation, b.saturation, t),
                colorFilter = Color.Lerp(a.colorFilter, b.colorFilter, t),
                whiteBalanceTemperature = Mathf.Lerp(a.whiteBalanceTemperature, b.whiteBalanceTemperature, t),
                whiteBalanceTint = Mathf.Lerp(a.whiteBalanceTint, b.whiteBalanceTint, t),
                bloomIntensity = Mathf.Lerp(a.bloomIntensity, b.bloomIntensity, t),
                bloomThreshold = Mathf.Lerp(a.bloomThreshold, b.bloomThreshold, t),
                vignetteIntensity = Mathf.Lerp(a.vignetteIntensity, b.vignetteIntensity, t)
            };
        }
    }
}
