/*
 * Runs a timed event on top of the day phases. Once bound to a day-night module, it listens for
 * phase changes. On a change in an allowed phase with no event running, it rolls the schedule to
 * decide whether an event starts and how long it lasts. IsActive reads false once Time.time passes
 * the end time, even before Tick clears the flag. The owner calls Bind to receive phases and Tick
 * to reset finished events.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Runtime-состояние редкого облачного события: смена фазы, ролл старта и планирование длительности.
    /// </summary>
    public sealed class WeatherEventRunner
    {
        private readonly WeatherEventSchedule _schedule;
        private DayNightModule _dayNight;
        private DayPhase _lastPhase;
        private bool _hasPhase;
        private bool _active;
        private float _endTime;

        public WeatherEventRunner(WeatherEventSchedule schedule)
        {
            // A null schedule falls back to a default instance, so later calls need no null
            // checks.
            _schedule = schedule ?? new WeatherEventSchedule();
        }

        public bool IsActive => _active && Time.time < _endTime;

        public void Bind(DayNightModule dayNight)
        {
            if (_dayNight != null)
            {
                _dayNight.PhaseChanged -= OnPhaseChanged;
            }

            _dayNight = dayNight;

            if (_dayNight != null)
            {
                _dayNight.PhaseChanged += OnPhaseChanged;
                // The first bind forces a roll. Rebinding in the same phase does not reroll, but a
                // different phase still rolls because it counts as a change.
                EvaluatePhase(_dayNight.CurrentPhase, forceRoll: !_hasPhase);
            }
        }

        public void Unbind()
        {
            if (_dayNight != null)
            {
                _dayNight.PhaseChanged -= OnPhaseChanged;
            }

            _dayNight = null;
        }

        public void Tick()
        {
            if (!_active)
            {
                return;
            }

            if (Time.time >= _endTime)
            {
                Stop();
            }
        }

        /// <summary>Цель plate visibility: 1 во время события, 0 в остальное время.</summary>
        public float TargetActivity => IsActive ? 1f : 0f;

        private void OnPhaseChanged(DayPhase phase)
        {
            EvaluatePhase(phase, forceRoll: true);
        }

        private void EvaluatePhase(DayPhase phase, bool forceRoll)
        {
            _schedule.Validate();

            // True on the first evaluation or on a new phase; forceRoll makes same-phase
            // evaluations roll as well.
            bool phaseJustChanged = !_hasPhase || phase != _lastPhase;
            _lastPhase = phase;
            _hasPhase = true;

            if (!_schedule.IsPhaseAllowed(phase))
            {
                if (_schedule.stopOutsideAllowedPhases)
                {
                    Stop();
                }

                return;
            }

            // An event that is still running is neither cut short nor rerolled by a move into
            // another allowed phase.
            if (_active && Time.time < _endTime)
            {
                return;
            }

            if (!phaseJustChanged && !forceRoll)
            {
                return;
            }

            if (_schedule.RollStart())
            {
                StartEvent();
            }
            else
            {
                // A failed roll also clears a finished event that Tick has not yet reset.
                Stop();
            }
        }

        private void StartEvent()
        {
            _active = true;
            // Example: at Time.time 100 with a rolled duration of 30, the event ends at 130, when
            // IsActive turns false.
            _endTime = Time.time + _schedule.RollDuration();
        }

        private void Stop()
        {
            _active = false;
            _endTime = 0f;
        }
    }
}
