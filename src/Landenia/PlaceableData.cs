/*
 * Editor-created asset describing a placeable item: name, price, category, prefab, grid footprint,
 * anchor cell and a list of effect assets. OnValidate keeps the sizes and price in valid ranges
 * while the asset is edited, and TryGetEffect is the only way code reads the effects.
 */
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "PlaceableData", menuName = "EviLab/Data/Placeable")]
    public class PlaceableData : ScriptableObject
    {
        [Header("Placeable settings")]
        [SerializeField] private string _displayName;
        [SerializeField] private double _price;
        [SerializeField] private PlaceableCategory _category;
        [SerializeField] private PlaceableEffectData[] _effects;
        
        [Header("Placeable prefab")]
        [SerializeField] private GameObject _placeablePrefab;
        
        [Header("Placeable sizes")]
        [SerializeField] private Vector2Int _footprintSize = Vector2Int.one;
        [SerializeField] private Vector2Int _anchorCell = Vector2Int.zero;
        
        public string DisplayName => _displayName;
        public double Price => _price;
        public PlaceableCategory Category => _category;
        public GameObject PlaceablePrefab => _placeablePrefab;
        public Vector2Int FootprintSize => _footprintSize;
        public Vector2Int AnchorCell => _anchorCell;

        private void OnValidate()
        {
            // Footprint is clamped first so the anchor below is clamped against the corrected
            // size.
            if (_footprintSize.x < 1)
                _footprintSize.x = 1;

            if (_footprintSize.y < 1)
                _footprintSize.y = 1;

            // Keeps the anchor inside the footprint: footprint (2,3) with anchor (5,-1) becomes
            // anchor (1,0).
            if (_anchorCell.x < 0)
                _anchorCell.x = 0;
            else if (_anchorCell.x >= _footprintSize.x)
                _anchorCell.x = _footprintSize.x - 1;

            if (_anchorCell.y < 0)
                _anchorCell.y = 0;
            else if (_anchorCell.y >= _footprintSize.y)
                _anchorCell.y = _footprintSize.y - 1;

            if (_price < 0)
                _price = 0;
        }

        /// <summary>
        /// Returns the first effect in array order that is a T or derives from it; later matches
        /// are ignored.
        /// </summary>
        public bool TryGetEffect<T>(out T effect) where T : PlaceableEffectData
        {
            effect = null;
            if (_effects == null)
                return false;

            foreach (var current in _effects)
            {
                // The type pattern fails on null, so empty slots in the array are skipped.
                if (current is not T result)
                    continue;

                effect = result;
                return true;
            }

            return false;
        }
    }
}
