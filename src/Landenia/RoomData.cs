/*
 * Editor-created asset describing a room: its RoomTypeData, a repair price that OnValidate keeps
 * non-negative, per-item rules and per-role employee requirements. TryGetItemData finds the item
 * rule for a given PlaceableData, and the two serializable classes below are the entries of those
 * rule arrays.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Landenia
{
    [CreateAssetMenu(fileName = "RoomData", menuName = "EviLab/Data/Room")]
    public class RoomData : ScriptableObject
    {
        [SerializeField] private RoomTypeData _roomTypeData;
        [SerializeField] private double _repairPrice;
        [SerializeField] private RoomItemData[] _roomItemData;
        [SerializeField] private RoomEmployeeData[] _roomEmployeeDatas;

        public RoomTypeData RoomType => _roomTypeData;
        public double RepairPrice => _repairPrice;
        /// <summary>
        /// Both arrays are exposed through IReadOnlyList without being copied.
        /// </summary>
        public IReadOnlyList<RoomItemData> ItemRules => _roomItemData;
        public IReadOnlyList<RoomEmployeeData> RoomEmployeeDatas => _roomEmployeeDatas;

        private void OnValidate()
        {
            if (_repairPrice < 0)
                _repairPrice = 0;
        }

        /// <summary>
        /// Linear search that returns the first rule whose PlaceableData is the same asset; false
        /// for a null argument, a missing array or no match.
        /// </summary>
        public bool TryGetItemData(PlaceableData placeableData, out RoomItemData roomItemData)
        {
            roomItemData = null;

            if (placeableData == null)
                return false;

            if (_roomItemData == null)
                return false;

            for (int i = 0; i < _roomItemData.Length; i++)
            {
                RoomItemData current = _roomItemData[i];
                // Null entries in the rule array are skipped rather than failing.
                if (current == null || current.PlaceableData != placeableData)
                    continue;

                roomItemData = current;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One employee rule: a role asset and a count that the Min attribute keeps at zero or above in
    /// the inspector.
    /// </summary>
    [System.Serializable]
    public class RoomEmployeeData
    {
        [SerializeField] private EmployeeRoleData _employeeRoleData;
        [SerializeField, Min(0)] private int _minimalEmployeeCount;
        
        public EmployeeRoleData EmployeeRoleData => _employeeRoleData;
        public int MinimalEmployeeCount => _minimalEmployeeCount;
    }

    /// <summary>
    /// One item rule: the PlaceableData it applies to, a minimum count, and a maximum count paired
    /// with a flag saying whether that maximum applies.
    /// </summary>
    [System.Serializable]
    public class RoomItemData
    {
        [SerializeField] private PlaceableData _placeableData;
        [SerializeField, Min(0)] private int _minimumCount;
        [SerializeField] private bool _hasMaximumCount;
        [SerializeField, Min(0)] private int _maximumCount;

        public PlaceableData PlaceableData => _placeableData;
        public int MinimumCount => _minimumCount;
        public bool HasMaximumCount => _hasMaximumCount;
        public int MaximumCount => _maximumCount;
    }
}
