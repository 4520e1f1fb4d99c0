/*
 * Drives hovering, selecting and repairing rooms through pointer moves and clicks on world points.
 * Point moves the pointer over a world position and lets 0.1 s pass, so the outline state shows in
 * the returned screen. Click reuses the click helper of the build tests. The repair tests follow
 * the money from the starting 500 through the repair price of 200.
 */
using System.Collections.Generic;
using Landenia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class SelectionRepairJobTests
    {
        /// <summary>
        /// These are world points on the store room that still needs repair, on the cradle standing
        /// in the main room, and on an empty spot of the main floor.
        /// </summary>
        private static readonly Vector3 StoreRoom = new(11f, 0f, 0f), StandingCradle = new(4f, 0.5f, 0f), MainFloor = new(-4f, 0f, -3f);

        private static string Point(Vector3 world) => Play.Do(BuildPlacementJobTests.PointAt(world), "wait 0.1");

        private static string Click(Vector3 world) => BuildPlacementJobTests.ClickAt(world);

        [Fact]
        public void Player_HoversAndRepairsTheStoreRoom()
        {
            Play.Start();
            Assert.Contains("Cradle at (4, 0, 0) outline on", Point(StandingCradle));
            string screen = Point(MainFloor);
            Assert.Contains("Cradle at (4, 0, 0) outline off", screen);
            Assert.Contains("MainRoom at (0, 0, 0) outline off", screen);
            Assert.Contains("StoreRoom at (11, 0, 0) outline on", Point(StoreRoom));

            // A click opens the repair panel; the pointer on the panel clears hover; Cancel closes it and the selection.
            Click(StoreRoom);
            // Moving the pointer onto the panel at the screen centre clears the store room's hover
            // outline.
            screen = Play.Do("mouse 960 540", "wait 0.1");
            Assert.Contains("\"Кладовая\"\n  \"Ремонт: 200\"\n  \"Отремонтировать\" [button RepairButton]", screen);
            Assert.Contains("StoreRoom at (11, 0, 0) outline off", screen);
            SelectionController selection = Object.FindFirstObjectByType<SelectionController>();
            Assert.IsType<RoomView>(selection.Selected);
            Play.Do("press RepairCancelButton", "wait 0.1");
            Assert.Null(selection.Selected);

            // Selecting the cradle hides the panel; an empty click clears the selection.
            Click(StoreRoom);
            Assert.DoesNotContain("RepairButton", Click(StandingCradle));
            Assert.IsType<CradleView>(selection.Selected);
            // A click at this screen point hits nothing selectable, so the selection becomes null.
            Play.Do("mouse 1700 900", "click left", "wait 0.1");
            Assert.Null(selection.Selected);

            // Confirm pays, opens the room (its grid takes a shelf now) and closes the panel; the room lights no more.
            Click(StoreRoom);
            Play.Do("press RepairButton", "wait 0.1");
            screen = Point(StoreRoom);
            // 500 − 200 = 300 after the repair.
            Assert.Contains("\"ДЕНЬГИ\"\n  \"300\"", screen);
            Assert.DoesNotContain("RepairButton", screen);
            Assert.Contains("StoreRoom at (11, 0, 0) outline off", screen);
            // Item 1 is bought and placed by the next click inside the store room, whose grid then
            // holds exactly one item.
            BuildPlacementJobTests.Buy(1);
            Click(StoreRoom);
            Assert.Single(BuildPlacementJobTests.Grid("StoreRoom").PlacedItems);
        }

        [Fact]
        public void RepairConfirm_CannotBeClickedWithTooLittleMoney()
        {
            Play.Start();
            // Two cradles leave 200, the price: still enough; a statue more leaves 140.
            BuildPlacementJobTests.Buy(3);
            Click(MainFloor);
            Click(new Vector3(0f, 0f, 2f));
            Play.Do("key escape");
            // With 200 left, exactly the price, the button is enabled.
            Assert.Contains("[button RepairButton]", Click(StoreRoom));
            Play.Do("press RepairCancelButton");
            BuildPlacementJobTests.Buy(2);
            Click(new Vector3(-4f, 0f, 3f));
            Play.Do("key escape");
            Click(StoreRoom);
            string screen = Play.Do("press RepairButton", "wait 0.1");
            // At 140 the button is disabled, and the press leaves the money unchanged.
            Assert.Contains("[button RepairButton, disabled]", screen);
            Assert.Contains("\"ДЕНЬГИ\"\n  \"140\"", screen);
        }

        [Fact]
        public void Selection_RaisesItsEventOnlyOnAChange()
        {
            Play.Start();
            SelectionController selection = Object.FindFirstObjectByType<SelectionController>();
            var raised = new List<IInteractable>();
            selection.SelectionChanged += raised.Add;

            // Repeated clicks on the same target, and clearing a selection that is already empty,
            // raise nothing. Only the cradle and then null for the floor are recorded.
            Click(StandingCradle);
            Click(StandingCradle);
            Click(MainFloor);
            Click(MainFloor);
            selection.ClearSelection();

            Assert.Equal(2, raised.Count);
            Assert.IsType<CradleView>(raised[0]);
            Assert.Null(raised[1]);
        }
    }
}
