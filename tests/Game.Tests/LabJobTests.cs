/*
 * Drives the lab in the host scene. One test plays a full research by mouse, key and button
 * commands; the others check the parts behind it directly. Predict fills the left and right flasks
 * by hand and calls NotifyGeneChanged after each, so LabSelectionController recomputes its
 * prediction. Other tests reach the controller's private gene-to-antigen CSV by reflection. They
 * also cover warehouse stock and reservation counts, a production run and its refund when switched
 * off, the unlock registry's events, and the tween kill order.
 */
using System.Linq;
using System.Reflection;
using Landenia;
using RAID.Ralvelia;
using RAID.Ralvelia.Tweening;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Researching a new species in the lab of the host's scene.</summary>
    [Collection("Engine")]
    public class LabJobTests
    {
        /// <summary>
        /// Returns the first scene object of the type. The tests assume the scene holds one.
        /// </summary>
        private static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        /// <summary>
        /// Finds a species by its display name among the gene catalog's entries. First throws if no
        /// entry matches.
        /// </summary>
        private static MonsterData Species(string name) =>
            Find<LabMonsterGeneCatalog>().GetEntries().First(e => e.Monster.DisplayName == name).Monster;

        /// <summary>
        /// The two flasks are told apart only by their GameObject names, Colb_Left and Colb_Right.
        /// </summary>
        private static ColbSelectable Colb(string side) =>
            Object.FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None).First(c => c.name == "Colb_" + side);

        /// <summary>Fills both flasks as the list and the gene pickers would, and returns the prediction.</summary>
        private static MonsterData Predict(string leftMonster, string leftGene, string rightMonster, string rightGene)
        {
            var lab = Find<LabSelectionController>();
            // The left flask is filled before the right one. Each fill notifies the controller, so
            // after the right flask the prediction sees both genes.
            foreach (var (side, monster, gene) in new[] { ("Left", leftMonster, leftGene), ("Right", rightMonster, rightGene) })
            {
                ColbSelectable colb = Colb(side);
                colb.AssignMonster(Species(monster));
                colb.AssignGene(gene, 0);
                lab.NotifyGeneChanged(colb);
            }

            return lab.PredictedResultMonster;
        }

        [Fact]
        public void Player_ResearchesGhoulFromZombieAndSkeleton()
        {
            Play.Start();
            // Hovering over the lab puts an outline on it in the world.
            Assert.Contains("Lab at (-10, 0, 2) outline on", Play.Do("mouse 420 674", "wait 0.2"));
            // The first click enters the lab, and a click on the left flask opens the monster
            // list. It shows three zombies, the same starting stock the warehouse tests count.
            string screen = Play.Do("click left", "wait 2", "mouse 809 351", "wait 0.2", "click left", "wait 0.5");
            Assert.Contains("[button ExitButtonLab]", screen);
            Assert.Contains("\"Зомби ×3\" [button MonsterItem]", screen);
            Assert.True(Find<StrategyCameraController>().IsInputLocked);

            // Picks the first list item and gene 3 for the left flask, then opens the right
            // flask's list.
            Play.Do("press MonsterItem 1", "wait 1", "press LeftGene3", "mouse 1110 351", "wait 0.2", "click left", "wait 0.5");
            screen = Play.Do("press MonsterItem 2", "wait 1");
            Assert.Contains("\"Холод\" [button RightGene3, disabled]", screen);
            // The chosen gene is drawn with a check mark. With both genes set, the start button
            // becomes available.
            screen = Play.Do("press LeftGene1", "press RightGene2", "wait 0.5");
            Assert.Contains("\"✓ Гниль\" [button LeftGene1]", screen);
            Assert.Contains("\"Запустить селекцию\" [button StartSelectionButton]", screen);

            // Left and opened again with both flasks filled, the lab offers the start at once.
            screen = Play.Do("key escape", "wait 1", "mouse 960 452", "click left", "wait 1.5");
            Assert.Contains("\"Запустить селекцию\" [button StartSelectionButton]", screen);
            Assert.Contains("\"3/3\"", Play.Do("press StartSelectionButton", "wait 2"));
            // The finished run adds one Гуль to the lab stock and leaves no zombie. It empties the
            // left flask and makes Гуль growable in the cradle.
            screen = Play.Do("wait 9");
            Assert.Contains("\"Исследование завершено: Гуль\"", screen);
            MonsterData ghoul = Species("Гуль");
            Assert.Equal(1, Find<LabMonsterWarehouse>().GetStock(ghoul));
            Assert.Equal(0, Find<LabMonsterWarehouse>().GetStock(Species("Зомби")));
            Assert.Null(Colb("Left").AssignedMonster);
            var cradle = Find<CradleView>().Cradle;
            Assert.Contains(ghoul, Find<GameManager>().ProductionSystem.GetGrowableMonsters(cradle));

            // A second escape leaves the lab and releases the camera lock.
            screen = Play.Do("key escape", "wait 1");
            Assert.DoesNotContain("ExitButtonLab", screen);
            Assert.False(Find<LabSelectionController>().IsOpen);
            Assert.False(Find<StrategyCameraController>().IsInputLocked);
        }

        [Fact]
        public void Lab_EscapeClosesTheListFirstAndAKnownResultCannotStart()
        {
            Play.Start();
            // Enters the lab, puts item 2 with gene 1 in the left flask, and opens the right
            // flask's list.
            Play.Do("mouse 420 674", "wait 0.2", "click left", "wait 2", "mouse 809 351", "wait 0.2", "click left", "wait 0.5",
                "press MonsterItem 2", "wait 1", "press LeftGene1", "mouse 1110 351", "wait 0.2", "click left", "wait 0.5");
            // With the list open, escape closes only the list; the lab stays open.
            string screen = Play.Do("key escape", "wait 0.2");
            Assert.DoesNotContain("MonsterItem", screen);
            Assert.Contains("ExitButtonLab", screen);

            // Left Кость with right Гниль (antigen Хруст) predicts Скелет, which the stock has already unlocked.
            Play.Do("mouse 1110 351", "wait 0.2", "click left", "wait 0.5", "press MonsterItem 1", "wait 1");
            screen = Play.Do("press RightGene1", "wait 1");
            Assert.Contains("\"Результат уже открыт: Скелет\"", screen);
            Assert.Contains("[button StartSelectionButton, disabled]", screen);

            screen = Play.Do("press ExitButtonLab", "wait 1");
            Assert.DoesNotContain("ExitButtonLab", screen);
            // The camera pulled back above the lab; world hover works again.
            Assert.Contains("Lab at (-10, 0, 2) outline on", Play.Do("mouse 960 450", "wait 0.2"));

            // A panel that starts inactive shows on its first call too.
            var panel = new GameObject("AlreadyOpened", typeof(RectTransform), typeof(CanvasGroup));
            // The panel is inactive before Show is called. Show has to activate it, and after a
            // second of play its alpha is 1.
            panel.SetActive(false);
            panel.AddComponent<LabAlreadyOpenedPanel>().Show("Результат уже открыт");
            Play.Do("wait 1");
            Assert.True(panel.activeSelf);
            Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void Lab_WithoutASelectionController_LocksTheCameraUntilItsInteractionIsSwitchedOff()
        {
            Play.Start();
            var interaction = Find<LabInteractionController>();
            // Clears the private selection controller reference. Entering the lab still locks the
            // camera, and only disabling the interaction component releases the lock.
            Kit.Set(interaction, "_selectionController", null);
            Play.Do("mouse 420 674", "wait 0.2", "click left", "wait 2");
            Assert.True(Find<StrategyCameraController>().IsInputLocked);

            interaction.enabled = false;
            Assert.False(Find<StrategyCameraController>().IsInputLocked);
        }

        [Fact]
        public void Tweens_KillWithCompleteLetsACallbackKillAnotherTween()
        {
            Play.Start();
            object first = new object(), second = new object();
            float secondValue = 0f;
            // Two one-second linear tweens keyed by plain objects. Killing the first with complete
            // runs its OnComplete, and that callback kills the second from inside the kill call.
            DOTween.To(v => secondValue = v, 1f, Ease.Linear, second);
            DOTween.To(_ => { }, 1f, Ease.Linear, first).OnComplete(() => DOTween.Kill(second));

            DOTween.Kill(first, complete: true);
            Play.Do("wait 2");
            // If the second tween had run on, two seconds would have taken it to 1, so a value
            // below 0.5 shows that it was killed.
            Assert.True(secondValue < 0.5f);
        }

        [Fact]
        public void Prediction_LooksUpTheRightGenesAntigenAndTakesTheFirstEntry()
        {
            Play.Start();
            // Зомби/Гниль with Скелет/Хруст gives Гуль (the player's job); swapped, the antigen of Гниль is Хруст: only Скелет holds Хруст.
            Assert.Equal("Скелет", Predict("Скелет", "Хруст", "Зомби", "Гниль")?.DisplayName);
            // Same genes give nothing, though Зомби holds Холод and its antigen Гниль.
            Assert.Null(Predict("Зомби", "Холод", "Скелет", "Холод"));
            // Холод with antigen Холод: Зомби, Скелет and Вампир hold it; the first entry wins.
            Assert.Equal("Зомби", Predict("Скелет", "Холод", "Зомби", "Голод")?.DisplayName);
            // Зомби in both flasks gives no result here.
            Assert.Null(Predict("Зомби", "Голод", "Зомби", "Гниль"));
        }

        [Fact]
        public void GeneAntigenCsv_SkipsTheHeaderReadsQuotesAndKeepsTheFirstRow()
        {
            Play.Start();
            // A fresh controller has its dictionary cleared, so only the CSV set below can fill
            // it.
            var lab = new GameObject("CsvLab").AddComponent<LabSelectionController>();
            Kit.Get<System.Collections.IDictionary>(lab, "_geneToAntigen").Clear();
            // The CSV covers a header row, a CRLF line end, a quoted field that holds a comma, a
            // blank line, a repeated key Кость, and an unquoted field padded with spaces.
            Kit.Set(lab, "_geneAntigenCsv", new TextAsset("\"Ген\",\"Антиген\"\r\n\"Гниль, старая\",Хруст\n\nКость,Голод\nКость,Кровь\n Холод ,\"Гниль\"\n"));
            // TryGetAntigen is private and returns its antigen through an out parameter, which
            // Invoke writes back into args[1].
            MethodInfo lookup = typeof(LabSelectionController).GetMethod("TryGetAntigen", BindingFlags.Instance | BindingFlags.NonPublic);
            string Antigen(string gene)
            {
                object[] args = { gene, null };
                return (bool)lookup.Invoke(lab, args) ? (string)args[1] : null;
            }

            // The header row is not stored as data.
            Assert.Null(Antigen("Ген"));
            Assert.Equal("Хруст", Antigen("Гниль, старая"));
            // Кость appears twice; the first row's value is the one kept.
            Assert.Equal("Голод", Antigen("Кость"));
            // The spaces around Холод are trimmed, and the quotes around Гниль are removed.
            Assert.Equal("Гниль", Antigen("Холод"));
        }

        [Fact]
        public void Production_RefusesShortStockAndRefundsDonorsWhenSwitchedOffMidDelivery()
        {
            Play.Start();
            var warehouse = Find<LabMonsterWarehouse>();
            MonsterData zombie = Species("Зомби"), skeleton = Species("Скелет");
            Predict("Зомби", "Гниль", "Скелет", "Хруст");
            // Reserving one skeleton first leaves too little free stock. The start is refused with
            // a message, and the zombie stock stays at 3.
            warehouse.TryReserve(skeleton, 1);
            Find<LabSelectionController>().StartProduction(Colb("Left"), Colb("Right"));
            Assert.False(Find<LabProductionController>().IsRunning);
            Assert.Contains("\"Недостаточно материала для исследования\"", Play.Do("wait 0.1"));
            Assert.Equal(3, warehouse.GetStock(zombie));

            warehouse.ReleaseReservation(skeleton, 1);
            Find<LabSelectionController>().StartProduction(Colb("Left"), Colb("Right"));
            // Once the reservation is released the start goes ahead, and 0.7 seconds in, two of
            // the three zombies have been taken.
            Play.Do("wait 0.7");
            Assert.Equal(1, warehouse.GetStock(zombie));

            var production = Find<LabProductionController>();
            // Switching production off mid-delivery stops the run, returns both donors to 3 each,
            // and unlocks gene editing.
            production.enabled = false;

            Assert.False(production.IsRunning);
            Assert.Equal(3, warehouse.GetStock(zombie));
            Assert.Equal(3, warehouse.GetStock(skeleton));
            Assert.False(Find<LabSelectionController>().IsGeneEditLocked);
        }

        [Fact]
        public void Warehouse_ReservationsLowerFreeStockAndTheOtherFlaskCountsOne()
        {
            Play.Start();
            var warehouse = Find<LabMonsterWarehouse>();
            MonsterData zombie = Species("Зомби");
            // There are 3 zombies. Reserving 2 leaves 1 free, so a second reservation of 2 and
            // consuming 2 are both refused.
            Assert.True(warehouse.TryReserve(zombie, 2));
            Assert.False(warehouse.TryReserve(zombie, 2));
            Assert.Equal(1, warehouse.GetFreeStock(zombie));
            Assert.False(warehouse.TryConsume(zombie, 2));

            // The left flask holds a zombie, so the single free one belongs to it. The right
            // flask's choices leave zombies out, while the left flask's own list counts one.
            Colb("Left").AssignMonster(zombie);
            ColbSelectable[] colbs = { Colb("Left"), Colb("Right") };
            Assert.DoesNotContain(warehouse.GetFreeFor(colbs[1], colbs), m => m.Item1 == zombie);
            Assert.Contains((zombie, 1), warehouse.GetFreeFor(colbs[0], colbs));

            int freeSeen = -1;
            // The handler reads the free stock during the event. Committing the 2 reserved moves
            // stock from 3 to 1 and reservations from 2 to 0, so free is already 1 when the event
            // fires.
            warehouse.StockChanged += () => freeSeen = warehouse.GetFreeStock(zombie);
            Assert.True(warehouse.TryCommitReservation(zombie, 2));
            Assert.Equal(1, freeSeen);
            Assert.Equal(1, warehouse.GetStock(zombie));
            Assert.Equal(0, warehouse.GetReserved(zombie));
        }

        [Fact]
        public void UnlockRegistry_RaisesOneEventPerSpecies()
        {
            Play.Start();
            var registry = Find<LabMonsterUnlockRegistry>();
            MonsterData vampire = Species("Вампир");
            int raised = 0;
            registry.Unlocked += m => raised++;

            // Zombie is already unlocked and raises nothing; the first vampire unlock raises once,
            // and the repeat raises nothing.
            registry.Unlock(Species("Зомби"));
            registry.Unlock(vampire);
            registry.Unlock(vampire);

            Assert.Equal(1, raised);
            Assert.True(registry.IsUnlocked(vampire));
        }
    }
}
