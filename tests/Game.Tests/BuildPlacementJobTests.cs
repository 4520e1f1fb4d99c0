/*
 * Tests buying, placing, turning, moving and selling placed items in two ways. The first three
 * tests drive the running scene through Play.Do command strings (point the mouse at a world point,
 * click, press named buttons and keys) and check the returned screen text and the main room's
 * grid. The rest build a bare room with Kit and call RoomGrid, PlacedItemMoveService and
 * PlacedItemSaleService directly. Scene tests begin with Play.Start and bare-room tests with
 * EngineHost.Reset. Grid, PointAt, ClickAt and Buy are internal, so the rest of the test assembly
 * can use them to turn cell coordinates into screen commands.
 */
using System.Globalization;
using System.Linq;
using Landenia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests, which reach the
    /// scene through static lookups such as Camera.main, never run alongside other tests in
    /// "Engine".
    /// </summary>
    [Collection("Engine")]
    public class BuildPlacementJobTests
    {
        /// <summary>The grid of the named room in the host's scene.</summary>
        internal static RoomGrid Grid(string room) =>
            Object.FindObjectsByType<RoomGrid>(FindObjectsSortMode.None).Single(g => g.transform.parent.name == room);

        /// <summary>The "mouse X Y" command that points at a world point through the main camera.</summary>
        internal static string PointAt(Vector3 world)
        {
            Camera cam = Camera.main;
            // Works as a pinhole projection. The point is taken into camera space and divided by
            // its depth and by h, the half-height of the view at unit depth (times the aspect for
            // x). That gives -1..1 across the view, which is then shifted to 0..1 and scaled to
            // pixels. A point dead ahead has local x and y of 0 and lands on the screen centre.
            // The point must lie in front of the camera, since local.z is the divisor.
            Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
            float h = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            float x = (local.x / local.z / (h * aspect) + 1f) * 0.5f * Screen.width;
            float y = (local.y / local.z / h + 1f) * 0.5f * Screen.height;
            // The "0" format rounds to whole pixels, and the invariant culture keeps the command
            // text the same on every locale.
            return string.Format(CultureInfo.InvariantCulture, "mouse {0:0} {1:0}", x, y);
        }

        /// <summary>
        /// World centre of cell (x, y) on the named room's grid, the main room by default.
        /// </summary>
        private static Vector3 Cell(int x, int y, string room = "MainRoom") => Grid(room).GetCellCenterWorld(new Vector2Int(x, y));

        /// <summary>Points at a world point, clicks there (left or right) and returns the screen.</summary>
        internal static string ClickAt(Vector3 world, string button = "left") =>
            Play.Do(PointAt(world), "wait 0.1", "click " + button, "wait 0.1");

        /// <summary>
        /// Opens the build catalog, waits for it to show, then presses the BuyButton of the given
        /// card; in these tests card 1 buys a shelf, 2 a statue and 3 a cradle.
        /// </summary>
        internal static void Buy(int card) => Play.Do("press BuildOpenButton", "wait 0.1", "press BuyButton " + card);

        /// <summary>
        /// ToArray takes a snapshot, so the asserts on it are not affected by later placements or
        /// sales.
        /// </summary>
        private static PlacedItem[] Placed() => Grid("MainRoom").PlacedItems.ToArray();

        [Fact]
        public void Player_BuysPlacesMovesAndSellsAShelf()
        {
            Play.Start();
            Buy(1);
            ClickAt(Cell(2, 3));
            // The pointer still rests on the new shelf, so this second left click tries a
            // placement over its own cells; Escape then ends placing.
            string screen = Play.Do("click left", "wait 0.1", "key escape", "wait 0.1");

            // One shelf placed and paid once; the second click on its own cells placed nothing, the ghost is hidden.
            PlacedItem shelf = Assert.Single(Placed());
            // The third test's purchases imply a start of 500 (2×150 + 80 + 60 + 60 spent down to
            // 0), so 420 means the 80 shelf was paid once.
            Assert.Contains("\"ДЕНЬГИ\"\n  \"420\"", screen);
            Assert.Contains("\"СКЛАД\"\n  \"6/15\"", screen);
            // Exactly one screen line names a shelf clone, so only the placed shelf is listed.
            Assert.Single(screen.Split('\n'), l => l.Contains("Стеллаж(Clone)"));
            // Exact equality shows the shelf sits on the cell centre itself.
            Assert.Equal(Cell(2, 3), shelf.transform.position);

            // Right-click → Move → a click one cell on (over its own old cell) moves it at no charge.
            ClickAt(Cell(2, 3), "right");
            Play.Do("press MoveButton");
            // At (2,3) the 2x1 shelf covers (2,3) and (3,3). At (3,3) it covers (3,3) and (4,3),
            // so the move works only because its own cell (3,3) counts as free, and (2,3) is
            // released.
            screen = ClickAt(Cell(3, 3));
            Assert.Equal(new Vector2Int(3, 3), shelf.StartCell);
            Assert.True(Grid("MainRoom").IsCellAvailableFor(new Vector2Int(2, 3)));
            Assert.Contains("\"ДЕНЬГИ\"\n  \"420\"", screen);

            // Sell → Cancel keeps it; Sell → Confirm refunds half, frees its cells and its capacity.
            ClickAt(Cell(3, 3), "right");
            Play.Do("press SellButton", "press CancelSaleButton", "wait 0.1");
            Assert.Single(Placed());
            ClickAt(Cell(3, 3), "right");
            screen = Play.Do("press SellButton", "press ConfirmSaleButton", "wait 0.1");
            Assert.Empty(Placed());
            // Uses == so that UnityEngine.Object's overloaded equality reports the destroyed shelf
            // as null; Assert.Null would see the still-set C# reference.
            Assert.True(shelf == null);
            // 460 = 420 + 40, half of the shelf's 80 price; capacity falls from 15 to 10, the 5
            // the shelf added.
            Assert.Contains("\"ДЕНЬГИ\"\n  \"460\"", screen);
            Assert.Contains("\"СКЛАД\"\n  \"6/10\"", screen);

            // A right-click on another shelf while a sale waits for confirmation closes the confirmation.
            Buy(1);
            ClickAt(Cell(2, 3));
            // Placing stays on after a placement, so this click puts a second shelf at (0,3),
            // covering (0,3) and (1,3), just short of (2,3).
            ClickAt(Cell(0, 3));
            Play.Do("key escape");
            ClickAt(Cell(2, 3), "right");
            Play.Do("press SellButton");
            // While the sale of the (2,3) shelf awaits confirmation, the screen after
            // right-clicking the other shelf shows no ConfirmSaleButton.
            Assert.DoesNotContain("ConfirmSaleButton", ClickAt(Cell(0, 3), "right"));
        }

        [Fact]
        public void QuarterTurns_TurnTheFootprintAndTheAnchorUnderThePointer()
        {
            Play.Start();
            Buy(1);
            ClickAt(Cell(1, 1));
            // Each r press adds a quarter turn that lasts into the next placement, so the four
            // shelves get 0°, 90°, 180° and 270°.
            Play.Do("key r");
            ClickAt(Cell(5, 1));
            Play.Do("key r");
            ClickAt(Cell(1, 5));
            Play.Do("key r");
            ClickAt(Cell(5, 5));

            // A 2x1 shelf anchored at (0,0): 90° gives 1x2 with the anchor at (0,1), 180° (1,0), 270° (0,0).
            PlacedItem[] items = Placed().OrderBy(i => (int)i.Rotation).ToArray();
            Assert.Equal(new[] { 0, 90, 180, 270 }, items.Select(i => (int)i.Rotation));
            Assert.Equal(new[] { new Vector2Int(2, 1), new Vector2Int(1, 2), new Vector2Int(2, 1), new Vector2Int(1, 2) },
                items.Select(i => i.FootprintSize));
            Assert.Equal(new[] { new Vector2Int(1, 1), new Vector2Int(5, 0), new Vector2Int(0, 5), new Vector2Int(5, 5) },
                items.Select(i => i.StartCell));
        }

        [Fact]
        public void Placement_PaysNothingOnTakenCellsOutsideTheGridInAClosedRoomPastTheMaximumOrShortOfMoney()
        {
            Play.Start();
            // Two cradles (the maximum) at 150; on taken cells, outside the grid, in the closed room or a third: refused.
            Buy(3);
            // Placing stays on across clicks, so each point is a fresh attempt, yet only two
            // cradles are accepted.
            foreach (Vector3 at in new[] { Cell(0, 0), Cell(1, 1), Cell(4, 4), Cell(6, 6), Cell(9, 0), Cell(2, 2, "StoreRoom") })
                ClickAt(at);
            Play.Do("key escape");
            Assert.Equal(2, Placed().Length);

            // A shelf and a statue leave 60: the catalog lets only the statue (price = money) be bought; a second one is refused.
            Buy(1);
            ClickAt(Cell(0, 7));
            Buy(2);
            ClickAt(Cell(2, 7));
            // Escape ends placing, and reopening the catalog puts its cards and their buy buttons'
            // state into the returned screen.
            string screen = Play.Do("key escape", "press BuildOpenButton", "wait 0.1");
            // Money is now 500 − 2×150 − 80 − 60 = 60. The 80 shelf card (2x1) is disabled, while
            // the statue at exactly 60 stays enabled.
            Assert.Contains("\"2x1\"\n  \"Купить\" [button BuyButton, disabled]", screen);
            Assert.Contains("\"Статуя\"\n  \"60\"\n  \"1x1\"\n  \"Купить\" [button BuyButton]\n", screen);
            Play.Do("press BuyButton 2");
            ClickAt(Cell(3, 7));
            // The statue at (3,7) took the last 60, so this click is refused for money.
            ClickAt(Cell(4, 7));
            screen = Play.Do("key escape");
            Assert.Equal(5, Placed().Length);
            Assert.Contains("\"ДЕНЬГИ\"\n  \"0\"", screen);
            // Six points for the two statues, 3 each.
            Assert.Contains("\"ПОНТЫ\"\n  \"6\"", screen);
            // Only the shelf adds to storage capacity; cradles and statues add nothing.
            Assert.Contains("\"СКЛАД\"\n  \"6/15\"", screen);
        }

        /// <summary>A bare open room with one grid of 4x2 cells: a shelf (capacity 3, at most one) and a statue.</summary>
        private static (RoomGrid grid, PlaceableData shelf, PlaceableData statue) Room(string name = "Room", PlaceableData shelf = null,
            bool canPlaceItems = true)
        {
            // A caller may pass a shelf so that two rooms share one PlaceableData. Otherwise a new
            // shelf is made with capacity 3 and price 80.
            shelf ??= Kit.Set(Kit.Placeable("Полка", storageCapacity: 3), "_price", 80d);
            PlaceableData statue = Kit.Set(Kit.Placeable("Статуя"), "_price", 60d);
            // The statue's only effect grants 3 prestige points, which a sale has to take back.
            Kit.Set(statue, "_effects", new PlaceableEffectData[]
                { Kit.Set(ScriptableObject.CreateInstance<PrestigeEffectData>(), "_points", 3) });
            var view = new GameObject(name).AddComponent<RoomView>();
            // The Room is set by reflection. The shelf's rule allows at most one, and
            // canPlaceItems goes into the room data, so a room can refuse every item.
            typeof(RoomView).GetProperty(nameof(RoomView.Room)).SetValue(view,
                new Room(Kit.RoomData(0, canPlaceItems, Kit.Rule(shelf, maximum: 1), Kit.Rule(statue)), RoomAccessState.Open));
            RoomGrid grid = new GameObject(name + "Surface").AddComponent<RoomGrid>();
            Kit.Set(grid, "_roomView", view);
            // A 4x2 grid: cells x 0..3, y 0..1.
            Kit.Set(grid, "_gridSize", new Vector2Int(4, 2));
            return (grid, shelf, statue);
        }

        private static T Put<T>(RoomGrid grid, PlaceableData data, Vector2Int start, Vector2Int size) where T : Component
        {
            var go = new GameObject(data.DisplayName, typeof(PlacedItem), typeof(T));
            var item = go.GetComponent<PlacedItem>();
            // The item is initialized first and then takes its cells; the Assert makes an
            // overlapping setup fail here rather than in a later check.
            item.Initialize(data, grid, start, size, PlacementRotation.Degrees0);
            Assert.True(grid.TryOccupyCells(start, size, item));
            return go.GetComponent<T>();
        }

        [Fact]
        public void AcceptItem_NeedsARuleForTheItemAndARoomTypeThatPlacesItems()
        {
            EngineHost.Reset();
            var (grid, shelf, _) = Room();
            // An item with a rule fits. An item with no rule is refused, and so is any item in a
            // room whose data forbids placing.
            Assert.True(grid.CanAcceptItem(shelf, null));
            Assert.False(grid.CanAcceptItem(Kit.Placeable("Без правила"), null));
            Assert.False(Room("Hall", shelf, canPlaceItems: false).grid.CanAcceptItem(shelf, null));
        }

        [Fact]
        public void Move_CountsItsOwnCellsAsFreeAndItselfNotAgainstTheMaximum_AndIsRefusedOnTakenCells()
        {
            EngineHost.Reset();
            var (grid, shelf, statue) = Room();
            var service = new PlacedItemMoveService();
            // The shelf covers (0,0) and (1,0), and the statue takes (3,0).
            PlacedItem moving = Put<PlacedItem>(grid, shelf, new Vector2Int(0, 0), new Vector2Int(2, 1));
            Put<PlacedItem>(grid, statue, new Vector2Int(3, 0), Vector2Int.one);

            // Moving to (1,0) needs (1,0) and (2,0). (1,0) is the shelf's own cell and counts as
            // free, and the shelf does not count against its own maximum of one.
            Assert.True(service.TryMove(moving, grid, new Vector2Int(1, 0), new Vector2Int(2, 1), PlacementRotation.Degrees0));
            Assert.True(grid.IsCellAvailableFor(new Vector2Int(0, 0)));
            Assert.False(grid.IsCellAvailableFor(new Vector2Int(2, 0)));

            // Cells (2,0) and (3,0) would overlap the statue, so the move is refused and the shelf
            // keeps (1,0), which stays taken.
            Assert.False(service.TryMove(moving, grid, new Vector2Int(2, 0), new Vector2Int(2, 1), PlacementRotation.Degrees0));
            Assert.Equal(new Vector2Int(1, 0), moving.StartCell);
            Assert.False(grid.IsCellAvailableFor(new Vector2Int(1, 0)));
        }

        [Fact]
        public void FailedMove_PutsTheItemBackOnItsCells()
        {
            EngineHost.Reset();
            var (from, shelf, _) = Room("From");
            RoomGrid to = Room("To", shelf).grid;
            PlacedItem item = Put<PlacedItem>(from, shelf, new Vector2Int(1, 1), Vector2Int.one);
            // The target grid already holds this item, so it refuses the new cells after the old ones were released.
            to.TryOccupyCells(new Vector2Int(0, 0), Vector2Int.one, item);

            Assert.False(new PlacedItemMoveService().TryMove(item, to, new Vector2Int(2, 1), Vector2Int.one, PlacementRotation.Degrees0));
            // After the refusal the item is back on its old grid and cell, and the target cell is
            // left free.
            Assert.Same(from, item.RoomGrid);
            Assert.False(from.IsCellAvailableFor(new Vector2Int(1, 1)));
            Assert.True(to.IsCellAvailableFor(new Vector2Int(2, 1)));
        }

        [Fact]
        public void Sale_RefundsHalfAndTakesPrestigeBack_RefusedWhileStorageOrACradleNeedsTheItem()
        {
            EngineHost.Reset();
            var (grid, shelf, statue) = Room();
            // Money starts at 0 and prestige at 3, the statue's points, and sales refund 0.5 of
            // the price.
            var economy = new Economy(0);
            var prestige = new Prestige(3);
            var storage = new Storage(new RoomStorageCapacitySource(1, new[] { grid }));
            var production = new ProductionSystem(storage, null);
            var sale = new PlacedItemSaleService(economy, storage, production, 0.5, new PlacedItemPrestigeService(prestige));

            PlacedItem placedStatue = Put<PlacedItem>(grid, statue, Vector2Int.zero, Vector2Int.one);
            // Selling the statue refunds 60 × 0.5 = 30 and takes prestige from 3 to 0, and its
            // cell is freed.
            Assert.True(sale.TrySell(placedStatue));
            Assert.Equal(30, economy.Money);
            Assert.Equal(0, prestige.Points);
            Assert.True(grid.IsCellAvailableFor(Vector2Int.zero));

            PlacedItem placedShelf = Put<PlacedItem>(grid, shelf, Vector2Int.zero, Vector2Int.one);
            MonsterData zombie = Kit.Monster("Зомби", 10, 5);
            storage.TryAdd(zombie);
            storage.TryAdd(zombie);
            // With two zombies stored, the shelf's added capacity is needed, so its sale is
            // refused. With one removed the sale goes through and pays 40, bringing money to 70.
            Assert.False(sale.TrySell(placedShelf));
            storage.TryRemove(zombie);
            Assert.True(sale.TrySell(placedShelf));

            CradleView cradle = Put<CradleView>(grid, Kit.Placeable("Колыбель"), Vector2Int.one, Vector2Int.one);
            Kit.Set(cradle, "_data", Kit.CradleData(zombie));
            cradle.Initialize();
            production.TryAddCradle(cradle.Cradle);
            production.TryStart(cradle.Cradle, zombie);
            // A producing cradle cannot be sold: its cell stays taken and money stays at 70 = 30 +
            // 40.
            Assert.False(sale.TrySell(cradle.GetComponent<PlacedItem>()));
            Assert.False(grid.IsCellAvailableFor(Vector2Int.one));
            Assert.Equal(70, economy.Money);
        }
    }
}
