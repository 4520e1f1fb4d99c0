/*
 * Holds the inspector settings for when a weather event may run: the allowed day phases, the
 * chance of starting, the duration range, and whether to stop in a disallowed phase. The weather
 * components validate it in Awake and build their event runner from it.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    // Расписание погодного события: фазы, шанс запуска, длительность.
    // Параметры удобно править в инспекторе у компонента погоды.
    [System.Serializable]
    public class WeatherEventSchedule
    {
        [Header("Phases")]
        public bool morning;
        public bool day;
        public bool evening;
        public bool night = true;

        [Header("Chance")]
        [Range(0f, 1f)]
        [Tooltip("Шанс запустить событие при входе в разрешённую фазу.")]
        public float startChance = 0.4f;

        [Header("Duration (sec)")]
        [Tooltip("Сколько длится событие после успешного ролла.")]
        public Vector2 durationSeconds = new Vector2(25f, 55f);

        [Tooltip("Гасить событие, если фаза сменилась на запрещённую.")]
        public bool stopOutsideAllowedPhases = true;

        /// <summary>
        /// Any phase value not listed here is treated as disallowed.
        /// </summary>
        public bool IsPhaseAllowed(DayPhase phase)
        {
            switch (phase)
            {
                case DayPhase.Morning:
                    return morning;
                case DayPhase.Day:
                    return day;
                case DayPhase.Evening:
                    return evening;
                case DayPhase.Night:
                    return night;
                default:
                    return false;
            }
        }

        public float RollDuration()
        {
            // Example: (25, 55) gives 25 to 55 s; (0, 0) gives exactly 0.1 s.
            float min = Mathf.Max(0.1f, durationSeconds.x);
            float max = Mathf.Max(min, durationSeconds.y);
            return Random.Range(min, max);
        }

        public bool RollStart()
        {
            // Because the comparison is ≤, a chance of 1 always passes.
            return Random.value <= Mathf.Clamp01(startChance);
        }

        public void Validate()
        {
            // Clamps the values in place, so RollDuration never sees a range that is reversed or
            // shorter than 0.1 s.
            startChance = Mathf.Clamp01(startChance);
            if (durationSeconds.x < 0.1f)
                durationSeconds.x = 0.1f;
            if (durationSeconds.y < durationSeconds.x)
                durationSeconds.y = durationSeconds.x;
        }
    }
}
