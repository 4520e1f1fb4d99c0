/*
 * Moves a placed item to new cells, possibly in another room grid, by validating first and then
 * releasing the old cells and occupying the new ones. If occupying the new cells fails after the
 * release, it puts the item back into its previous cells. Only the item's placement record is
 * updated; moving its transform is left to the caller.
 */
using System;
using UnityEngine;

namespace Landenia
{
    public class PlacedItemMoveService
    {
        /// <summary>
        /// Returns false for a null item, an item with no grid or a null target grid. It also
        /// returns false when the old grid refuses to release the item, or the target grid refuses
        /// its cells or its data.
        /// </summary>
        public bool CanMove(PlacedItem movingItem, RoomGrid roomGrid, Vector2Int startCell, Vector2Int footprintSize)
        {
            if (movingItem == null)
                return false;

            if (movingItem.RoomGrid == null)
                return false;

            if (roomGrid == null)
                return false;

            if (!movingItem.RoomGrid.CanReleaseCells(movingItem))
                return false;

            if (!roomGrid.CanOccupyCells(startCell, footprintSize, movingItem))
                return false;

            if (!roomGrid.CanAcceptItem(movingItem.Data, movingItem))
                return false;

            return true;
        }

        public bool TryMove(PlacedItem movingItem, RoomGrid roomGrid, Vector2Int startCell, Vector2Int footprintSize,
            PlacementRotation rotation)
        {
            if (!CanMove(movingItem, roomGrid, startCell, footprintSize))
                return false;

            // Captured before release so the item can be put back into exactly its old cells.
            var previousRoomGrid = movingItem.RoomGrid;
            var previousStartCell = movingItem.StartCell;
            var previousFootprintSize = movingItem.FootprintSize;

            if (!previousRoomGrid.TryReleaseCells(movingItem))
                return false;

            // If the old cells cannot be taken back either, the item would belong to no grid, so
            // this throws instead of returning false.
            if (!roomGrid.TryOccupyCells(startCell, footprintSize, movingItem))
            {
                if (!previousRoomGrid.TryOccupyCells(previousStartCell, previousFootprintSize, movingItem))
                    throw new InvalidOperationException("Не получилось вернуть объект на место!");

                return false;
            }

            // The record is rewritten only after the new cells are held, so a failed move leaves
            // StartCell, FootprintSize and Rotation unchanged.
            movingItem.UpdatePlacement(roomGrid, startCell, footprintSize, rotation);
            return true;
        }
    }
}
