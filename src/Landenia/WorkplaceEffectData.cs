/*
 * Placeable effect asset carrying a workplace count that the Min attribute keeps at zero or above.
 */
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "WorkplaceEffect", menuName = "EviLab/Data/Workplace effect")]
    public class WorkplaceEffectData : PlaceableEffectData
    {
        [SerializeField, Min(0)] private int _workplaceCount;

        public int WorkplaceCount => _workplaceCount;
    }
}
