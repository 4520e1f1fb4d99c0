/*
 * Drives the standing cradle through its panel from the host scene. It starts a zombie, stops it
 * at 25% and resumes until the zombie lands in storage. Next it fills storage so that a finished
 * zombie has to wait, then frees one slot. Last, it unlocks a third species and watches the
 * dropdown grow. Storage changes and the unlock are made directly on scene objects between
 * commands, and the screen text checks how the panel reacts.
 */
using Landenia;
using RAID.Ralvelia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The standing cradle grows monsters into storage, as the player drives it through its panel.</summary>
    [Collection("Engine")]
    public class CradleJobTests
    {
        [Fact]
        public void Player_GrowsAZombieIntoStorage_WaitsForRoom_AndSeesALaterUnlock()
        {
            Play.Start();
            // The click opens the cradle panel; its dropdown starts with the two species shown.
            string screen = Play.Do("mouse 1185 560", "click left");
            Assert.Contains("dropdown MonsterDropdown: \"Зомби\" (1 of 2)", screen);
            Assert.Contains("\"Колыбель\"\n  \"Простаивает\"", screen);

            // After 5 of the zombie's 20 seconds the cradle is at 25%. Choosing entry 1 changes
            // nothing, because the dropdown is disabled while growing.
            screen = Play.Do("choose MonsterDropdown 0", "press GrowButton", "wait 5", "choose MonsterDropdown 1");
            Assert.Contains("dropdown MonsterDropdown: \"Зомби\" (1 of 2) [disabled]", screen);
            Assert.Contains("\"Зомби растет: 25%\"", screen);
            Assert.Contains("\"Остановить\" [button StopButton]", screen);

            // Stopping keeps the progress: three seconds later it still reads 25%.
            screen = Play.Do("press StopButton", "wait 3");
            Assert.Contains("\"Зомби - остановлено: 25%\"", screen);

            // 15 more seconds finish the 20-second zombie: it goes to storage (6 held at the start).
            screen = Play.Do("press GrowButton", "wait 15.2");
            Assert.Contains("\"Простаивает\"", screen);
            Assert.Contains("\"СКЛАД\"\n  \"7/10\"", screen);

            var manager = Object.FindFirstObjectByType<GameManager>();
            MonsterData zombie = Object.FindFirstObjectByType<CradleView>().Cradle.Data.PossibleMonsters[0];
            // TryAdd is repeated until it refuses, which fills storage to its capacity.
            while (manager.Storage.TryAdd(zombie)) { }
            // With storage full, the finished zombie stays in the cradle, and Grow is disabled
            // until it leaves.
            screen = Play.Do("press GrowButton", "wait 20.2");
            Assert.Contains("\"Готов - ждет место на складе\"", screen);
            Assert.Contains("\"Растить\" [button GrowButton, disabled]", screen);

            // Freeing one slot lets the waiting zombie in on the next update, so storage is back
            // at 10/10 and the cradle is idle.
            manager.Storage.TryRemove(zombie);
            screen = Play.Do("wait 0.1");
            Assert.Contains("\"Простаивает\"", screen);
            Assert.Contains("\"СКЛАД\"\n  \"10/10\"", screen);

            // Entry 2 is not in the dropdown at first. Unlocking it through the lab's registry
            // adds it as a third entry.
            MonsterData ghoul = Object.FindFirstObjectByType<CradleView>().Cradle.Data.PossibleMonsters[2];
            Object.FindFirstObjectByType<LabMonsterUnlockRegistry>().Unlock(ghoul);
            screen = Play.Do("wait 0.1");
            Assert.Contains("dropdown MonsterDropdown: \"Зомби\" (1 of 3)", screen);
        }
    }
}
