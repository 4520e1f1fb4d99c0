/*
 * Records where an item sits: its data, its room grid, its start cell, its rotated footprint and
 * its rotation. Initialize sets all of these when the item is created, and UpdatePlacement
 * rewrites everything except Data after a move, so an item's data never changes.
 */
using UnityEngine;

namespace Landenia
{
    public class PlacedItem : MonoBehaviour
    {
        public PlaceableData Data { get; private set; }
        public RoomGrid RoomGrid { get; private set; }

        /// <summary>
        /// Cells are counted from this corner toward +x and +y across FootprintSize, which is
        /// already swapped for a 90 or 270 degree rotation.
        /// </summary>
        public Vector2Int StartCell { get; private set; }
        public Vector2Int FootprintSize { get; private set; }
        public PlacementRotation Rotation { get; private set; }

        public void Initialize(PlaceableData data, RoomGrid roomGrid, Vector2Int startCell, Vector2Int footprintSize, PlacementRotation rotation)
        {
            Data = data;
            RoomGrid = roomGrid;

            StartCell = startCell;
            FootprintSize = footprintSize;
            Rotation = rotation;
        }

        public void UpdatePlacement(RoomGrid roomGrid, Vector2Int startCell, Vector2Int footprintSize, PlacementRotation rotation)
        {
            RoomGrid = roomGrid;

            StartCell = startCell;
            FootprintSize = footprintSize;
            Rotation = rotation;
        }
    }
}
