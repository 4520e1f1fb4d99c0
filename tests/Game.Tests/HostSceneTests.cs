/*
 * Provides Play, the helper every scene test uses, and checks the host scene itself. Start resets
 * the engine host, runs the host program's start and returns the described screen. Do feeds
 * commands to Program.Run and returns the described screen once they are done. Tests search that
 * text with Assert.Contains. HostSceneTests checks the starting HUD, and it checks that services
 * whose fields point at destroyed objects find live ones again when they start.
 */
using Host;
using RAID.Ralvelia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Plays the host's scene with the player's commands, as `dotnet run --project host` does.</summary>
    internal static class Play
    {
        /// <summary>Loads a fresh scene and returns the screen.</summary>
        public static string Start()
        {
            // The reset comes first so each test gets a fresh scene, not the objects left by the
            // previous test.
            EngineHost.Reset();
            Program.Start();
            return EngineHost.DescribeScreen();
        }

        /// <summary>Plays the commands, one a line, and returns the screen after them.</summary>
        public static string Do(params string[] commands)
        {
            // Commands run in the order given, so a wait takes effect before the next command
            // runs.
            foreach (string command in commands)
                Program.Run(command);
            return EngineHost.DescribeScreen();
        }
    }

    [Collection("Engine")]
    public class HostSceneTests
    {
        [Fact]
        public void Scene_LoadsAndTheHudShowsTheStartingMoney()
        {
            string screen = Play.Start();

            Assert.Contains("\"ДЕНЬГИ\"\n  \"500\"", screen);
            Assert.Contains("\"УТРО\"\n  \"07:15\"", Play.Do("wait 5"));
        }

        [Fact]
        public void Services_LookUpAgainWhatTheirFieldsHoldDestroyed()
        {
            Play.Start();
            // Each entry pairs a freshly woken component with the fields that Kit filled with
            // destroyed objects.
            var woken = new (MonoBehaviour, string[])[]
            {
                (Kit.WakeWithDestroyed<BasicOrdersService>("_warehouse", "_gameManager"), new[] { "_warehouse", "_gameManager" }),
                (Kit.WakeWithDestroyed<DayNightModule>("_worldClock"), new[] { "_worldClock" }),
                (Kit.WakeWithDestroyed<ResourceStatsHud>("_clock", "_gameManager"), new[] { "_clock", "_gameManager" }),
                (Kit.WakeWithDestroyed<LabSelectionStartButton>("_selection"), new[] { "_selection" }),
                (Kit.WakeWithDestroyed<PeriodStatsTracker>("_clock", "_basicOrders", "_specialOrders"),
                    new[] { "_clock", "_basicOrders", "_specialOrders" }),
            };

            foreach (var (component, fields) in woken)
                foreach (string field in fields)
                    Assert.True(Kit.Get<Object>(component, field) != null, component.GetType().Name + "." + field);
        }
    }
}
