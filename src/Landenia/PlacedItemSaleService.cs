/*
 * Sells a placed item. It first checks that the item can leave its grid, that any storage capacity
 * it adds can be removed, and that any cradle it holds can leave production. It then removes the
 * cradle, releases the cells, pays the refund and removes prestige. The item's GameObject is not
 * destroyed here; the caller does that after a true result.
 */
namespace Landenia
{
    public class PlacedItemSaleService
    {
        private Economy _economy;
        private Storage _storage;
        private ProductionSystem _productionSystem;
        private PlacedItemPrestigeService _placedItemPrestigeService;
        
        /// <summary>
        /// Fraction of the item's price paid back on sale.
        /// </summary>
        private double _sellCoefficient;

        public PlacedItemSaleService(Economy economy, Storage storage, ProductionSystem productionSystem, double sellCoefficient, PlacedItemPrestigeService placedItemPrestigeService)
        {
            _economy = economy;
            _storage = storage;
            _productionSystem = productionSystem;
            _sellCoefficient = sellCoefficient;
            _placedItemPrestigeService = placedItemPrestigeService;
        }

        public bool CanSell(PlacedItem placedItem)
        {
            if (placedItem == null)
                return false;

            if (placedItem.Data == null)
                return false;

            if (placedItem.RoomGrid == null)
                return false;

            if (!placedItem.RoomGrid.CanReleaseCells(placedItem))
                return false;

            // Only items with a storage capacity effect are checked against the storage.
            if (placedItem.Data.TryGetEffect<StorageCapacityEffectData>(out var storageEffectData)
                && !_storage.CanDecreaseCapacityBy(storageEffectData.Capacity))
            {
                return false;
            }

            // An item with a CradleView can be sold only when it has a cradle and production
            // allows that cradle's removal.
            if (placedItem.TryGetComponent<CradleView>(out var cradleView))
            {
                if (cradleView.Cradle == null)
                    return false;

                if (!_productionSystem.CanRemoveCradle(cradleView.Cradle))
                    return false;
            }

            return true;
        }

        public bool TrySell(PlacedItem placedItem)
        {
            if (!CanSell(placedItem))
                return false;

            // The cradle is removed before the cells are released, and re-added below if the
            // release fails.
            if (placedItem.TryGetComponent<CradleView>(out var cradleView)
                && !_productionSystem.TryRemoveCradle(cradleView.Cradle))
            {
                return false;
            }

            if (!placedItem.RoomGrid.TryReleaseCells(placedItem))
            {
                if (cradleView != null)
                    _productionSystem.TryAddCradle(cradleView.Cradle);

                return false;
            }

            // Example: Price 100 with coefficient 0.5 refunds 50. Storage capacity is checked in
            // CanSell and falls with the released cells, as it is read from the items in the grids.
            _economy.Receive(placedItem.Data.Price * _sellCoefficient);
            // The result is ignored, so items without a prestige effect still sell.
            _placedItemPrestigeService.TryRemoveOnSale(placedItem);

            return true;
        }
    }
}
