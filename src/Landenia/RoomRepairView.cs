/*
 * Displays a room's name and repair price in a confirmation panel and exposes its buttons so a
 * controller can wire them. The panel starts hidden in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Landenia
{
    public class RoomRepairView : MonoBehaviour
    {
        [SerializeField]
        private GameObject _repairConfirmPanel;
        [SerializeField]
        private TMP_Text _roomNameText;
        [SerializeField]
        private TMP_Text _roomPriceText;

        [SerializeField]
        private Button _confirmButton;
        [SerializeField]
        private Button _cancelButton;

        public Button ConfirmButton => _confirmButton;
        public Button CancelButton => _cancelButton;

        private void Awake()
        {
            Hide();
        }

        /// <summary>
        /// If the room, its data or its room type is null, nothing is shown or changed, and the
        /// panel keeps whatever state it had.
        /// </summary>
        public void Show(Room room)
        {
            if (room == null)
                return;

            if (room.RoomData == null)
                return;

            if (room.RoomData.RoomType == null)
                return;

            _roomNameText.text = room.RoomData.RoomType.DisplayName;
            // F0 rounds the price to a whole number; for example, 1499.6 shows as 1500.
            _roomPriceText.text = $"Ремонт: {room.RoomData.RepairPrice:F0}";
            
            _repairConfirmPanel?.SetActive(true);
        }

        /// <summary>
        /// Called from Awake and by the controller whenever no room is selected.
        /// </summary>
        public void Hide()
        {
            _repairConfirmPanel?.SetActive(false);
        }
    }
}
