/*
 * Placeable effect asset carrying a capacity value that the Min attribute keeps at zero or above.
 */
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "StorageCapacityEffectData", menuName = "EviLab/Data/Storage capacity effect")]
    public class StorageCapacityEffectData : PlaceableEffectData
    {
        [SerializeField, Min(0)] private int _capacity;

        public int Capacity => _capacity;
    }
}
