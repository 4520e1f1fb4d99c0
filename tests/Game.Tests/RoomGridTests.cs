using Landenia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class RoomGridTests
    {
        private readonly PlaceableData _shelf;
        private readonly PlaceableData _plant;
        private readonly RoomGrid _grid;
        private readonly RoomView _roomView;

        public RoomGridTests()
        {
            // Reset destroys every object, assets too, so the data is made after it.
            EngineHost.Reset();
            _shelf = Kit.Placeable("Полка", storageCapacity: 3);
            _plant = Kit.Placeable("Растение");
            _roomView = new GameObject("Room").AddComponent<RoomView>();
            SetRoom(RoomAccessState.Open, Kit.RoomData(0, true, Kit.Rule(_shelf, maximum: 1), Kit.Rule(_plant)));

            var surface = new GameObject("Surface");
            surface.transform.position = new Vector3(10, 0, 0);
            _grid = surface.AddComponent<RoomGrid>();
            Kit.Set(_grid, "_roomView", _roomView);
            Kit.Set(_grid, "_gridSize", new Vector2Int(4, 3));
            Kit.Set(_grid, "_cellSize", 1f);
        }

        private void SetRoom(RoomAccessState state, RoomData data)
        {
            typeof(RoomView).GetProperty(nameof(RoomView.Room)).SetValue(_roomView, new Room(data, state));
        }

        private PlacedItem Item(PlaceableData data)
        {
            var item = new GameObject(data.DisplayName).AddComponent<PlacedItem>();
            item.Initialize(data, _grid, Vector2Int.zero, Vector2Int.one, PlacementRotation.Degrees0);
            return item;
        }

        [Fact]
        public void Cells_AreTakenReleasedAndRefusedWhenHeldOrOutside()
        {
            PlacedItem first = Item(_plant);
            PlacedItem second = Item(_plant);

            Assert.True(_grid.TryOccupyCells(new Vector2Int(0, 0), new Vector2Int(2, 2), first));
            Assert.False(_grid.IsCellAvailableFor(new Vector2Int(1, 1)));
            Assert.True(_grid.IsCellAvailableFor(new Vector2Int(1, 1), first));
            Assert.False(_grid.TryOccupyCells(new Vector2Int(1, 0), new Vector2Int(2, 1), second));
            Assert.False(_grid.TryOccupyCells(new Vector2Int(3, 2), new Vector2Int(2, 1), second));
            Assert.False(_grid.TryOccupyCells(new Vector2Int(2, 2), Vector2Int.one, first));

            Assert.True(_grid.TryReleaseCells(first));
            Assert.False(_grid.CanReleaseCells(first));
            Assert.True(_grid.TryOccupyCells(new Vector2Int(1, 0), new Vector2Int(2, 1), second));
        }

        [Fact]
        public void Cells_MapWorldPointsAroundTheGridCentre()
        {
            Assert.Equal(new Vector3(8.5f, 0, -1), _grid.GetCellCenterWorld(Vector2Int.zero));
            Assert.True(_grid.TryGetCell(_grid.GetCellCenterWorld(new Vector2Int(3, 2)), out Vector2Int cell));
            Assert.Equal(new Vector2Int(3, 2), cell);
            Assert.False(_grid.TryGetCell(new Vector3(12.1f, 0, 0), out _));
        }

        [Fact]
        public void AcceptItem_NeedsAnOpenRoomOfAPlacingTypeAndAFreeRuleSlot()
        {
            PlacedItem shelf = Item(_shelf);
            Assert.True(_grid.CanAcceptItem(_shelf, null));
            Assert.False(_grid.CanAcceptItem(Kit.Placeable("Без правила"), null));

            _grid.TryOccupyCells(Vector2Int.zero, Vector2Int.one, shelf);
            Assert.False(_grid.CanAcceptItem(_shelf, null));
            Assert.True(_grid.CanAcceptItem(_shelf, shelf));
            Assert.True(_grid.CanAcceptItem(_plant, null));

            SetRoom(RoomAccessState.AvailableForRepair, Kit.RoomData(0, true, Kit.Rule(_plant)));
            Assert.False(_grid.CanAcceptItem(_plant, null));
            SetRoom(RoomAccessState.Open, Kit.RoomData(0, false, Kit.Rule(_plant)));
            Assert.False(_grid.CanAcceptItem(_plant, null));
        }

        [Fact]
        public void RoomCapacity_CountsTheShelvesPlacedNow()
        {
            var source = new RoomStorageCapacitySource(5, new[] { _grid });
            PlacedItem shelf = Item(_shelf);

            _grid.TryOccupyCells(Vector2Int.zero, Vector2Int.one, shelf);
            _grid.TryOccupyCells(Vector2Int.one, Vector2Int.one, Item(_plant));
            Assert.Equal(8, source.Capacity);

            _grid.TryReleaseCells(shelf);
            Assert.Equal(5, source.Capacity);
        }
    }
}
