/*
 * Editor-created asset naming a room type and holding a flag exposed as CanPlaceItems, read by
 * other code.
 */
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "RoomTypeData", menuName = "EviLab/Data/Room type")]
    public class RoomTypeData : ScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private bool _canPlaceItems;
        
        public string DisplayName => _displayName;
        public bool CanPlaceItems => _canPlaceItems;
    }
}
