/*
 * Covers the strategy camera, the world clock, the day and night module and the weather. The first
 * two tests drive the full scene by input and read camera positions, HUD text, lights and sounds
 * from the described screen. The clock and day-night tests instead reset the engine and load a
 * small hand-built scene, stepping it frame by frame with EngineHost.RunFrame; DayNightScene
 * builds the day-night one. The weather test binds WeatherEventRunner instances to that module and
 * changes the phase by hand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RAID.Ralvelia;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    /// <summary>The strategy camera, the world clock and HUD, day and night, and the weather.</summary>
    [Collection("Engine")]
    public class WorldJobTests
    {
        private static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        [Fact]
        public void Player_PansTurnsAndZooms_ThenTheDayTurnsIntoAStormyEvening()
        {
            string screen = Play.Start();
            // The HUD starts at year 1818, week 1, day 1, morning 06:00. The camera sits at offset
            // (0, 12, −12) from a target at the origin, pitched 45°.
            Assert.Contains("\"ГОД\"\n  \"1818\"\n  \"НЕДЕЛЯ\"\n  \"1\"\n  \"ДЕНЬ\"\n  \"1\"\n  \"УТРО\"\n  \"06:00\"", screen);
            Assert.Contains("camera Main Camera at (0, 12, -12) angles (45, 0, 0)", screen);

            // Half a second of w moves the camera 10 units forward, so panning runs at 20 units a
            // second.
            Assert.Contains("camera Main Camera at (0, 12, -2) angles (45, 0, 0)", Play.Do("hold w 0.5"));
            Assert.Contains("camera Main Camera at (-12, 12, 10) angles (45, 90, 0)", Play.Do("hold q 1"));
            // One notch of 120 asks for 24 units, more than the 16.97 left above the 6-unit
            // minimum, so the distance stops at 6: 6 · sin 45° = 4.24.
            Assert.Contains("camera Main Camera at (-4.24, 4.24, 10) angles (45, 90, 0)", Play.Do("scroll 120"));

            // Tonight's storm is certain; 06:00 + 1.5 s held + 44.2 s of a 96-second day is 17:26.
            var storm = Find<StormWeather>();
            Kit.Set(Kit.Get<WeatherEventSchedule>(storm, "_schedule"), "startChance", 1f);
            // screen still holds the output of Play.Start, so this checks the lamp at 06:00.
            Assert.Contains("light Lamp off intensity 1", screen);

            string evening = Play.Do("wait 44.2");
            Assert.Contains("\"ВЕЧЕР\"\n  \"17:26\"", evening);
            Assert.Equal(DayPhase.Evening, Find<DayNightModule>().CurrentPhase);
            Assert.DoesNotContain("light Lamp off", evening);
            Assert.Contains("light Lamp on intensity 1", evening);

            // 1200 drops a second living about a second each: the rain holds about 1200, thunder follows lightning.
            screen = Play.Do("wait 3");
            Assert.Equal(1200f, storm.GetComponent<ParticleSystem>().emission.rateOverTime.constantMax);
            // The particle count is read from the storm's line in the described screen.
            Assert.InRange(int.Parse(Regex.Match(screen, @"StormWeather at \S+ \S+ \S+ particles (\d+)").Groups[1].Value), 1000, 1400);
            // A thunder sound may show in either screen, so both are searched.
            Assert.Matches(@"\n  sound Thunder\d\n", evening + screen);
        }

        [Fact]
        public void Camera_StaysInsideItsBounds_AndZoomsWithinItsDistances()
        {
            Play.Start();
            // Bounds x -20..20, z -15..15; the offset (0, 12, -12) sits behind the target.
            Assert.Contains("camera Main Camera at (20, 12, 3)", Play.Do("hold d 2", "hold w 2"));
            // The target stops at (−20, −15), so the camera's z is −15 − 12 = −27.
            Assert.Contains("camera Main Camera at (-20, 12, -27)", Play.Do("hold a 3", "hold s 3"));
            // The wheel: 24 units a notch, distance kept within 6..40.
            Assert.Contains("camera Main Camera at (-20, 28.28, -43.28)", Play.Do("scroll -1200"));
            // Zooming all the way in stops at 6: 4.24 up, and −15 − 4.24 = −19.24.
            Assert.Contains("camera Main Camera at (-20, 4.24, -19.24)", Play.Do("scroll 1200"));
            // Drag up lowers the camera to its lowest angle, 20 degrees over the horizon.
            Assert.Contains("angles (20, 0, 0)", Play.Do("hold middle 1 drag 0 20"));
        }

        /// <summary>
        /// Hours 5 and 10 are morning, 11 and 16 are day, 20 is evening, and 21 and 4 are night;
        /// only these hours are checked.
        /// </summary>
        [Theory]
        [InlineData(4, DayPhase.Night)]
        [InlineData(5, DayPhase.Morning)]
        [InlineData(10, DayPhase.Morning)]
        [InlineData(11, DayPhase.Day)]
        [InlineData(16, DayPhase.Day)]
        [InlineData(20, DayPhase.Evening)]
        [InlineData(21, DayPhase.Night)]
        public void Clock_ThePhaseOfEachHour(int hour, DayPhase phase) => Assert.Equal(phase, WorldClock.ResolvePhase(hour));

        [Fact]
        public void Clock_CountsDaysAndWeeks_AndNamesTheDayThatEnded()
        {
            EngineHost.Reset();
            WorldClock clock = null;
            // The clock is built inside LoadScene with 10-second days, and the result of Kit.Set
            // is kept as the clock.
            EngineHost.LoadScene(() => clock = Kit.Set(new GameObject("Clock").AddComponent<WorldClock>(), "_realSecondsPerGameDay", 10f));
            var events = new List<string>();
            var ended = new List<(int week, int day, bool weekEnded)>();
            clock.DayChanged += () =>
            {
                // Called inside the handler, ResolveCompletedDay gives the week and day of the day
                // that just ended, and whether that day closed its week.
                clock.ResolveCompletedDay(out int week, out int day, out bool weekEnded);
                ended.Add((week, day, weekEnded));
                events.Add("day");
            };
            clock.WeekChanged += () => events.Add("week");
            clock.PhaseHintChanged += p => events.Add(p.ToString());

            // Starts at 06:00 of day 1; one second is 2.4 game hours.
            for (int i = 0; i < 67; i++)
                EngineHost.RunFrame(1f);
            // 67 s are 160.8 game hours after 06:00, which is 6 days and 16.8 hours, so it is day
            // 7 at 22:48.
            Assert.Equal((1818, 1, 7, 7), (clock.Year, clock.WeekNumber, clock.DayOfWeek, clock.DayNumber));
            Assert.Equal(("НОЧЬ", "22:48"), (clock.FormatPhaseLabel(), clock.FormatClock()));

            // One more second reaches 01:12 on day 8, the first day of week 2.
            EngineHost.RunFrame(1f);
            Assert.Equal((2, 1, 8), (clock.WeekNumber, clock.DayOfWeek, clock.DayNumber));
            Assert.Equal(Enumerable.Range(1, 7).Select(d => (1, d, d == 7)), ended);
            // The day event fires before the week event.
            Assert.Equal(new[] { "day", "week" }, events.Skip(events.Count - 2));
            // The phase hints for day, evening and night come before the day changes, and the
            // morning hint comes after it.
            Assert.Equal(new[] { "Day", "Evening", "Night", "day", "Morning" }, events.Take(5));
        }

        private static DayNightModule DayNightScene(out Light sun, out Light lamp, out Volume volume)
        {
            EngineHost.Reset();
            // The shaders are declared with the properties the test reads back, so the lamp
            // material and the skybox carry _EmissionColor and _Exposure.
            EngineHost.DeclareShader("Universal Render Pipeline/Lit", "_EmissionColor");
            EngineHost.DeclareShader("Skybox/Procedural", "_Exposure");
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural"));
            Light s = null, l = null;
            Volume v = null;
            DayNightModule module = null;
            EngineHost.LoadScene(() =>
            {
                s = new GameObject("Sun").AddComponent<Light>();
                s.type = LightType.Directional;
                // The lamp is both a light and a renderer, and the module receives them as its
                // artificial lights and its emissive renderers.
                var lampGo = new GameObject("Lamp", typeof(Light), typeof(MeshRenderer));
                l = lampGo.GetComponent<Light>();
                lampGo.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
                v = new GameObject("Volume").AddComponent<Volume>();
                v.profile = ScriptableObject.CreateInstance<VolumeProfile>();
                v.profile.Add<Bloom>();
                module = new GameObject("DayNight").AddComponent<DayNightModule>();
                Kit.Set(module, "_artificialLights", new[] { l });
                Kit.Set(module, "_emissiveRenderers", new Renderer[] { lampGo.GetComponent<MeshRenderer>() });
                // Each phase lasts 10 s, so a full cycle takes 40 s.
                module.ActiveConfig.morningDuration = module.ActiveConfig.dayDuration = 10f;
                module.ActiveConfig.eveningDuration = module.ActiveConfig.nightDuration = 10f;
            });
            (sun, lamp, volume) = (s, l, v);
            return module;
        }

        [Fact]
        public void DayNight_WithoutAClock_BlendsTowardTheNextPhase_AndKeepsTheOrder()
        {
            var module = DayNightScene(out Light sun, out _, out Volume volume);
            var phases = new List<DayPhase>();
            module.PhaseChanged += phases.Add;

            // 51 frames of 0.1 s run 5.1 s.
            for (int i = 0; i < 51; i++)
                EngineHost.RunFrame(0.1f);
            // Half of the morning: halfway between the morning and the day presets.
            Assert.Equal(DayPhase.Morning, module.CurrentPhase);
            Assert.Equal(1.425f, sun.intensity, 3);
            Assert.Equal(35f, sun.transform.eulerAngles.x, 2);
            Assert.Equal(0.60f, RenderSettings.ambientLight.r, 3);
            Assert.Equal(0.00575f, RenderSettings.fogDensity, 5);
            Assert.Equal(1.15f, RenderSettings.skybox.GetFloat("_Exposure"), 3);
            Assert.Equal(0.27f, volume.profile.components.OfType<Bloom>().Single().intensity.value, 3);

            // 40 more seconds run one full cycle, so the recorded phases come back round to
            // morning.
            for (int i = 0; i < 400; i++)
                EngineHost.RunFrame(0.1f);
            // The first recorded event is the starting morning itself.
            Assert.Equal(new[] { DayPhase.Morning, DayPhase.Day, DayPhase.Evening, DayPhase.Night, DayPhase.Morning }, phases.Take(5));
        }

        [Fact]
        public void DayNight_LampsComeOnAtEvening_AndGoOffAtMorning_AndTheDebugLabelShowsThePhase()
        {
            var module = DayNightScene(out _, out Light lamp, out _);
            // One frame applies the starting morning, which shows no emission.
            EngineHost.RunFrame();
            Material glass = lamp.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(Color.black, glass.GetColor("_EmissionColor"));

            module.SetPhase(DayPhase.Evening);
            Assert.Equal(module.ActiveConfig.emissionColor, glass.GetColor("_EmissionColor"));
            module.SetPhase(DayPhase.Night);
            Assert.True(lamp.enabled);
            module.SetPhase(DayPhase.Morning);
            Assert.False(lamp.enabled);
            Assert.Equal(Color.black, glass.GetColor("_EmissionColor"));

            // The debug label stays hidden until showPhaseDebug is set and a frame is run.
            Assert.DoesNotContain("Фаза:", EngineHost.DescribeScreen());
            module.ActiveConfig.showPhaseDebug = true;
            EngineHost.RunFrame();
            Assert.Contains("Фаза: Morning", EngineHost.DescribeScreen());
        }

        [Fact]
        public void WeatherRunner_StartsOnItsRoll_EndsInTime_AndStopsOutsideItsPhases()
        {
            var module = DayNightScene(out _, out _, out _);
            // With autoAdvance off, the phase changes only through SetPhase.
            module.ActiveConfig.autoAdvance = false;
            EngineHost.RunFrame();
            // sure always starts at night and lasts exactly 5 s, while never has a start chance of
            // zero.
            var sure = new WeatherEventRunner(new WeatherEventSchedule { night = true, startChance = 1f, durationSeconds = new Vector2(5f, 5f) });
            var never = new WeatherEventRunner(new WeatherEventSchedule { night = true, startChance = 0f });
            sure.Bind(module);
            never.Bind(module);
            Assert.False(sure.IsActive);

            module.SetPhase(DayPhase.Night);
            // Entering night sets each runner's target activity from its roll: 1 for sure and 0
            // for never.
            Assert.Equal((1f, 0f), (sure.TargetActivity, never.TargetActivity));
            // 4.9 s is still inside the 5-second run.
            for (int i = 0; i < 49; i++)
                EngineHost.RunFrame(0.1f);
            Assert.True(sure.IsActive);
            // After 5.1 s, a Tick ends the run.
            EngineHost.RunFrame(0.2f);
            sure.Tick();
            Assert.False(sure.IsActive);

            // Leaving night and entering it again rolls again and restarts the event, and leaving
            // night once more stops it.
            module.SetPhase(DayPhase.Morning);
            module.SetPhase(DayPhase.Night);
            Assert.True(sure.IsActive);
            module.SetPhase(DayPhase.Morning);
            Assert.False(sure.IsActive);
        }
    }
}
