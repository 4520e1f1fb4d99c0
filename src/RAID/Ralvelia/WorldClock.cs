/*
 * Keeps game time for the scene as a single registered instance. Awake sets the accumulated game
 * seconds from the start hour and minute, then records the starting day, week and phase. Each
 * Update turns real frame time into game seconds and raises DayChanged, then WeekChanged only when
 * the day also changed, then PhaseHintChanged. All calendar and clock values are derived on demand
 * from that one accumulated total, and the -100 execution order lets Awake and Update run before
 * default-order scripts.
 */
using System;
using UnityEngine;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-100)]
    public sealed class WorldClock : MonoBehaviour
    {
        public const int EpochYear = 1818;

        [Header("Scale")]
        [Tooltip("Сколько реальных секунд длится один игровой день (24 игровых часа).")]
        [SerializeField] private float _realSecondsPerGameDay = 480f;

        [Header("Calendar")]
        [Tooltip("Сколько игровых дней в одной неделе.")]
        [SerializeField, Min(1)] private int _daysPerWeek = 7;

        [Header("Start")]
        [SerializeField, Range(0, 23)] private int _startHour = 6;
        [SerializeField, Range(0, 59)] private int _startMinute = 0;

        /// <summary>
        /// The only stored time value; it is a double so precision holds as days accumulate.
        /// </summary>
        private double _totalGameSeconds;
        private bool _started;

        /// <summary>
        /// -1 only until Awake stores the real baseline; Update does nothing before then because
        /// _started is false.
        /// </summary>
        private int _lastDay = -1;
        private int _lastWeek = -1;
        private DayPhase _lastPhaseHint;

        public static WorldClock Instance { get; private set; }

        public event Action DayChanged;

        public event Action WeekChanged;

        public event Action<DayPhase> PhaseHintChanged;

        /// <summary>Game-seconds advanced this frame.</summary>
        public float DeltaGameSeconds { get; private set; }

        /// <summary>Completed days since the world clock started (0 = day 1 in progress).</summary>
        public int DaysPassed => (int)(_totalGameSeconds / SecondsPerDay);

        /// <summary>Day number for UI (completed days + 1, so day 1 ends at 24:00).</summary>
        public int DayNumber => DaysPassed + 1;

        /// <summary>Same as DayNumber.</summary>
        public int AbsoluteDayNumber => DayNumber;

        public int DaysPerWeek => Mathf.Max(1, _daysPerWeek);

        /// <summary>Week of the world, starting at 1.</summary>
        public int WeekNumber => DaysPassed / DaysPerWeek + 1;

        /// <summary>Day within the current world week, 1–7 by default.</summary>
        public int DayOfWeek => DaysPassed % DaysPerWeek + 1;

        /// <summary>Calendar year on the world timeline (simple 365-day years).</summary>
        public int Year => EpochYear + DaysPassed / DaysPerYear;

        /// <summary>Day within the current year, 1–365.</summary>
        public int DayOfYear => (DaysPassed % DaysPerYear) + 1;

        /// <summary>Time since midnight at the start of the current day.</summary>
        public float TimeOfDaySeconds => (float)(_totalGameSeconds % SecondsPerDay);

        /// <summary>
        /// The modulo keeps the hour below 24 even if the float remainder rounds up to a whole day.
        /// </summary>
        public int Hour => Mathf.FloorToInt(TimeOfDaySeconds / 3600f) % 24;
        public int Minute => Mathf.FloorToInt(TimeOfDaySeconds / 60f) % 60;
        public int Second => Mathf.FloorToInt(TimeOfDaySeconds) % 60;

        public DayPhase PhaseFromClock => ResolvePhase(Hour);

        private const double SecondsPerDay = 86400d;
        private const int DaysPerYear = 365;

        private void Awake()
        {
            Instance = this;
            _realSecondsPerGameDay = Mathf.Max(10f, _realSecondsPerGameDay);
            _daysPerWeek = Mathf.Max(1, _daysPerWeek);

            // A 06:00 start gives 21600 seconds, still within day 0.
            _totalGameSeconds = _startHour * 3600d + _startMinute * 60d;

            _lastDay = DaysPassed;
            _lastWeek = WeekNumber;
            _lastPhaseHint = PhaseFromClock;
            _started = true;

            // Adds a PeriodStatsTracker next to the clock only when one is missing.
            if (GetComponent<PeriodStatsTracker>() == null)
                gameObject.AddComponent<PeriodStatsTracker>();
        }

        private void OnDestroy()
        {
            // Clears Instance only when it points to this object, so destroying a duplicate leaves
            // the active clock registered.
            if (Instance == this)
                Instance = null;
        }

        private void OnValidate()
        {
            _realSecondsPerGameDay = Mathf.Max(10f, _realSecondsPerGameDay);
            _daysPerWeek = Mathf.Max(1, _daysPerWeek);
        }

        private void Update()
        {
            if (!_started)
                return;

            // The scale is recomputed every frame, so inspector changes made during play apply at
            // once.
            float timeScale = (float)(SecondsPerDay / Mathf.Max(10f, _realSecondsPerGameDay));
            DeltaGameSeconds = Time.deltaTime * timeScale;
            _totalGameSeconds += DeltaGameSeconds;

            int dayNow = DaysPassed;
            // Compares with the last day seen rather than counting boundaries, so a delta that
            // skips several days still fires DayChanged only once.
            if (dayNow != _lastDay)
            {
                _lastDay = dayNow;
                DayChanged?.Invoke();

                // Nested because the week number can only move when the day does.
                int weekNow = WeekNumber;
                if (weekNow != _lastWeek)
                {
                    _lastWeek = weekNow;
                    WeekChanged?.Invoke();
                }
            }

            DayPhase phaseNow = PhaseFromClock;
            if (phaseNow != _lastPhaseHint)
            {
                _lastPhaseHint = phaseNow;
                PhaseHintChanged?.Invoke(phaseNow);
            }
        }

        /// <summary>Calendar labels for the day/week that just ended (after DayChanged).</summary>
        public void ResolveCompletedDay(out int weekNumber, out int dayOfWeek, out bool weekEnded)
        {
            // Meant to run after DayChanged, when DaysPassed already points at the new day, so one
            // is subtracted. For example, DaysPassed 7 with 7-day weeks gives index 6, so week 1,
            // day 7, and weekEnded is true. Max(0) covers the first day, before any day has
            // completed.
            int completedIndex = Mathf.Max(0, DaysPassed - 1);
            int daysPerWeek = DaysPerWeek;
            weekNumber = completedIndex / daysPerWeek + 1;
            dayOfWeek = completedIndex % daysPerWeek + 1;
            weekEnded = dayOfWeek == daysPerWeek;
        }

        public string FormatClock() => $"{Hour:00}:{Minute:00}";

        public string FormatClockWithSeconds() => $"{Hour:00}:{Minute:00}:{Second:00}";

        public string FormatHourLabel() => $"{Hour:00}:00";

        public string FormatPhaseLabel()
        {
            // Any enum value without a case gives an empty label.
            return PhaseFromClock switch
            {
                DayPhase.Morning => "УТРО",
                DayPhase.Day => "ДЕНЬ",
                DayPhase.Evening => "ВЕЧЕР",
                DayPhase.Night => "НОЧЬ",
                _ => ""
            };
        }

        public string FormatCalendarLabel()
        {
            return $"{Year}  ·  Неделя {WeekNumber}, День {DayOfWeek}";
        }

        public string FormatHudLine()
        {
            return $"{FormatCalendarLabel()}  ·  {FormatPhaseLabel()}  {FormatClock()}";
        }

        /// <summary>
        /// Hours 5–10 are Morning, 11–16 Day, 17–20 Evening, and all others, 21–4, are Night.
        /// </summary>
        public static DayPhase ResolvePhase(int hour)
        {
            if (hour >= 5 && hour < 11)
                return DayPhase.Morning;
            if (hour >= 11 && hour < 17)
                return DayPhase.Day;
            if (hour >= 17 && hour < 21)
                return DayPhase.Evening;
            return DayPhase.Night;
        }

        /// <summary>Resolves the scene clock without requiring callers to create one.</summary>
        public static WorldClock Resolve()
        {
            // Caches the first WorldClock found in the scene and returns null if there is none; it
            // never creates one.
            if (Instance != null)
                return Instance;

            Instance = FindFirstObjectByType<WorldClock>();
            return Instance;
        }
    }
}
