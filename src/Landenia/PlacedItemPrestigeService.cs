/*
 * Adds or removes the prestige points carried by an item's PrestigeEffectData: a gain when it is
 * placed and a loss when it is sold. Both methods return false and change nothing for a null item,
 * null data, no prestige effect or points of zero or less.
 */
namespace Landenia
{
    public class PlacedItemPrestigeService
    {
        private readonly Prestige _prestige;

        public PlacedItemPrestigeService(Prestige prestige)
        {
            _prestige = prestige;
        }

        public bool TryApplyOnPlacement(PlacedItem placedItem)
        {
            if (placedItem == null)
                return false;

            if (placedItem.Data == null)
                return false;

            if (!placedItem.Data.TryGetEffect<PrestigeEffectData>(out var prestigeEffectData))
                return false;

            // Non-positive points are skipped, so Gain never receives zero or a negative amount.
            if (prestigeEffectData.Points <= 0)
                return false;

            _prestige.Gain(prestigeEffectData.Points);
            return true;
        }

        public bool TryRemoveOnSale(PlacedItem placedItem)
        {
            if (placedItem == null)
                return false;

            if (placedItem.Data == null)
                return false;

            if (!placedItem.Data.TryGetEffect<PrestigeEffectData>(out var prestigeEffectData))
                return false;

            if (prestigeEffectData.Points <= 0)
                return false;

            // Takes away the same Points value that TryApplyOnPlacement adds; for example, 5
            // points are lost for an item whose effect gave 5.
            _prestige.Lose(prestigeEffectData.Points);
            return true;
        }
    }
}
