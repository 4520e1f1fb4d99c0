/*
 * Abstract base that lets different effect assets share PlaceableData's effect array;
 * PrestigeEffectData carries a non-negative prestige point count.
 */
using UnityEngine;

namespace Landenia
{
    public abstract class PlaceableEffectData : ScriptableObject { }
    
    [CreateAssetMenu(fileName = "PrestigeEffect", menuName = "EviLab/Data/Effects/Prestige")]
    public class PrestigeEffectData : PlaceableEffectData
    {
        [SerializeField, Min(0)] private int _points;

        public int Points => _points;
    }
}
