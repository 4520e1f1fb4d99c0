/*
 * A serializable bundle of lighting, fog, sky and post-processing values that describes one look.
 * The Header attributes only group the fields in the inspector.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    [System.Serializable]
    public struct AtmospherePreset
    {
        [Header("Lighting")] public Color sunColor;
        public float sunIntensity;
        public Vector3 sunEulerAngles;
        public Color ambientColor;

        [Header("Fog / Sky")] public Color fogColor;
        public float fogDensity;
        public Color skyTint;
        public Color groundColor;
        public float skyExposure;

        /// <summary>
        /// No ranges are enforced on these floats, so the inspector accepts any value.
        /// </summary>
        [Header("Volume Post")] public float postExposure;
        public float contrast;
        public float saturation;
        public Color colorFilter;
        public float whiteBalanceTemperature;
        public float whiteBalanceTint;
        public float bloomIntensity;
        public float bloomThreshold;
        public float vignetteIntensity;
    }
}
