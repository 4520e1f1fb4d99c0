using Host;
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
            EngineHost.Reset();
            Program.Start();
            return EngineHost.DescribeScreen();
        }

        /// <summary>Plays the commands, one a line, and returns the screen after them.</summary>
        public static string Do(params string[] commands)
        {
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
            Assert.Contains("\"УТРО\"\n  \"07\"", Play.Do("wait 5"));
        }
    }
}
