using System.Collections.Generic;
using UnityEngine;

namespace Landenia
{
    /// <summary>
    /// The cells of a room's build surface, laid out in the local X/Z plane and centred on this
    /// transform. Keeps which placed item holds which cell and checks the room's item rules.
    /// </summary>
    public class RoomGrid : MonoBehaviour
    {
        [SerializeField] private RoomView _roomView;
        [SerializeField, Tooltip("Число клеток по X и Z")] private Vector2Int _gridSize = new Vector2Int(10, 10);
        [SerializeField, Tooltip("Размер клетки"), Min(0.01f)] private float _cellSize = 1f;

        private readonly Dictionary<Vector2Int, PlacedItem> _cellOwners = new();
        private readonly Dictionary<PlacedItem, List<Vector2Int>> _itemCells = new();

        public IReadOnlyCollection<PlacedItem> PlacedItems => _itemCells.Keys;

        /// <summary>
        /// Example: a 10×10 grid of 1-unit cells maps local (-5, 0, -5) to cell (0,0) and local
        /// (4.5, 0, 4.5) to cell (9,9). False outside the grid.
        /// </summary>
        public bool TryGetCell(Vector3 worldPoint, out Vector2Int cell)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            cell = new Vector2Int(
                Mathf.FloorToInt((local.x + _gridSize.x * _cellSize * 0.5f) / _cellSize),
                Mathf.FloorToInt((local.z + _gridSize.y * _cellSize * 0.5f) / _cellSize));

            return IsInside(cell);
        }

        public Vector3 GetCellCenterWorld(Vector2Int cell)
        {
            var local = new Vector3(
                (cell.x + 0.5f - _gridSize.x * 0.5f) * _cellSize,
                0f,
                (cell.y + 0.5f - _gridSize.y * 0.5f) * _cellSize);

            return transform.TransformPoint(local);
        }

        /// <summary>
        /// A cell is available inside the grid when no item but the ignored one holds it.
        /// </summary>
        public bool IsCellAvailableFor(Vector2Int cell, PlacedItem ignored = null)
        {
            if (!IsInside(cell))
                return false;

            return !_cellOwners.TryGetValue(cell, out PlacedItem owner) || owner == ignored;
        }

        public bool CanOccupyCells(Vector2Int startCell, Vector2Int footprintSize, PlacedItem ignored)
        {
            if (footprintSize.x < 1 || footprintSize.y < 1)
                return false;

            for (int x = 0; x < footprintSize.x; x++)
            {
                for (int y = 0; y < footprintSize.y; y++)
                {
                    if (!IsCellAvailableFor(startCell + new Vector2Int(x, y), ignored))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refused for an item this grid already holds; a move releases the old cells first.
        /// </summary>
        public bool TryOccupyCells(Vector2Int startCell, Vector2Int footprintSize, PlacedItem item)
        {
            if (item == null || _itemCells.ContainsKey(item))
                return false;

            if (!CanOccupyCells(startCell, footprintSize, null))
                return false;

            var cells = new List<Vector2Int>();
            for (int x = 0; x < footprintSize.x; x++)
            {
                for (int y = 0; y < footprintSize.y; y++)
                {
                    Vector2Int cell = startCell + new Vector2Int(x, y);
                    _cellOwners[cell] = item;
                    cells.Add(cell);
                }
            }

            _itemCells[item] = cells;
            return true;
        }

        public bool CanReleaseCells(PlacedItem item)
        {
            return item != null && _itemCells.ContainsKey(item);
        }

        public bool TryReleaseCells(PlacedItem item)
        {
            if (!CanReleaseCells(item))
                return false;

            foreach (Vector2Int cell in _itemCells[item])
                _cellOwners.Remove(cell);

            _itemCells.Remove(item);
            return true;
        }

        /// <summary>
        /// The room must be open, its type must allow items and it must have a rule for this item;
        /// a rule with a maximum counts the items already here, not counting the moving one.
        /// </summary>
        public bool CanAcceptItem(PlaceableData placeableData, PlacedItem movingItem)
        {
            if (placeableData == null || _roomView == null)
                return false;

            Room room = _roomView.Room;
            if (room == null || room.AccessState != RoomAccessState.Open || room.RoomData == null)
                return false;

            if (room.RoomData.RoomType == null || !room.RoomData.RoomType.CanPlaceItems)
                return false;

            if (!room.RoomData.TryGetItemData(placeableData, out RoomItemData rule))
                return false;

            if (!rule.HasMaximumCount)
                return true;

            int count = 0;
            foreach (PlacedItem item in _itemCells.Keys)
            {
                if (item != movingItem && item.Data == placeableData)
                    count++;
            }

            return count < rule.MaximumCount;
        }

        private bool IsInside(Vector2Int cell)
        {
            return cell.x >= 0 && cell.y >= 0 && cell.x < _gridSize.x && cell.y < _gridSize.y;
        }
    }
}
